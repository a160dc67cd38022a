// Stand-in for the UTBase plugin framework (outside code, not part of this product).
// Basic shared types: config object, logger contract, utility marker, notice type, plugin description.
using System;

namespace UTBase
{
    /// <summary>Base class of the application-wide configuration object handed to utilities and plugins.</summary>
    public class AppConfigObject
    {
        public AppConfigObject()
        {
        }
    }

    /// <summary>Log levels. The aliases share values with the first seven members.</summary>
    public enum LoggerType
    {
        Fatal = 0,
        Exception = 1,
        Warning = 2,
        Infomation = 3,
        Verbose = 4,
        Debug = 5,
        Lower = 6,

        Error = Exception,
        Warn = Warning,
        Info = Infomation,
        Std = Infomation,
        Log = Infomation,
        Trace = Verbose,
    }

    /// <summary>Logger supplied by the host (see CoreBase.GetLogger).</summary>
    public interface ILogger
    {
        bool Log(LoggerType ntype, string msg, params object[] args);
    }

    /// <summary>Marker for utilities that can be looked up with CoreBase.FindUtility.</summary>
    public interface IUtility
    {
        string Name { get; }
    }

    /// <summary>Kind of an application notice.</summary>
    public enum NoticeType
    {
        System,
        Plugin,
    }

    /// <summary>Descriptive metadata for a plugin class. Informational only.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class PlugsDescriptionAttribute : Attribute
    {
        public string Name { get; set; }
        public string Guid { get; set; }
        public string ProviderGuid { get; set; }
        public string DllName { get; set; }
        public string Discription { get; set; }
        public int Revision { get; set; }
    }
}
