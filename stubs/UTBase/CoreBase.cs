// Stand-in for the UTBase plugin framework (outside code, not part of this product).
// The host: loads the plugin config file, creates and initializes utilities and plugins,
// routes system notices, forwards logging and keeps the exit signal.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using UTBase.Plugins;
using UTBase.Utilities;

namespace UTBase.Core
{
    public abstract class CoreBase : IDisposable
    {
        private sealed class Entry<T>
        {
            public string Name;
            public string Data;
            public T Item;
        }

        private readonly object _sync = new object();
        private readonly List<Entry<UtilityBase>> _utilities = new List<Entry<UtilityBase>>();
        private readonly List<Entry<ServicePluginBase>> _plugins = new List<Entry<ServicePluginBase>>();
        // Never disposed, so WaitForExit/IsExited keep working after Dispose.
        private readonly ManualResetEventSlim _exit = new ManualResetEventSlim(false);
        private readonly int _concurrency;
        private int _initializeStarted;
        private int _disposeStarted;
        private volatile bool _isDisposed;
        private ILogger _logger;
        private AppConfigObject _appConfig;

        /// <summary>Console message box for ShowMessage/AskQuestion notices.</summary>
        protected MessageBox _msgBox = new MessageBox();

        protected CoreBase(int concurrency)
        {
            _concurrency = concurrency;
        }

        public AppConfigObject AppConfig
        {
            get { return _appConfig; }
        }

        public bool IsExited
        {
            get { return _exit.IsSet; }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        protected abstract ILogger GetLogger();

        protected abstract AppConfigObject GetAppConfigObject();

        /// <summary>Handles System notices sent with SyncNotify.</summary>
        protected virtual NoticeResult OnProcessingAppNotice(AppNotice appNotice)
        {
            return new AppNoticeResult(false, "unknown notice", null);
        }

        /// <summary>
        /// Reads the plugin config file, creates the utilities and plugins it lists and registers them
        /// by name. Nothing is registered if the file is invalid. Must be called before Initialize.
        /// </summary>
        public void LoadConfig(string pluginConfigFile)
        {
            if (pluginConfigFile == null)
            {
                throw new ArgumentNullException("pluginConfigFile");
            }

            var doc = new XmlDocument();
            doc.XmlResolver = null;
            using (var reader = XmlReader.Create(pluginConfigFile,
                new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                doc.Load(reader);
            }

            var utilities = new List<Entry<UtilityBase>>();
            foreach (XmlElement element in SelectElements(doc, "/configuration/utilities/utility"))
            {
                utilities.Add(CreateEntry<UtilityBase>(element, pluginConfigFile));
            }

            var plugins = new List<Entry<ServicePluginBase>>();
            foreach (XmlElement element in SelectElements(doc, "/configuration/plugins/plugin"))
            {
                plugins.Add(CreateEntry<ServicePluginBase>(element, pluginConfigFile));
            }

            lock (_sync)
            {
                if (_initializeStarted != 0 || _disposeStarted != 0)
                {
                    throw new InvalidOperationException("LoadConfig must be called before Initialize and Dispose.");
                }

                CheckNames(utilities, _utilities, "utility");
                CheckNames(plugins, _plugins, "plugin");

                foreach (var u in utilities)
                {
                    u.Item.Attach(u.Name);
                    _utilities.Add(u);
                }
                foreach (var p in plugins)
                {
                    p.Item.Attach(this, p.Name);
                    _plugins.Add(p);
                }
            }
        }

        /// <summary>
        /// Creates the logger and the config object, then initializes the utilities
        /// (OnInitConfigObject then OnInit, one by one) and the plugins (all OnInitConfigObject,
        /// then all OnInit, then all OnInitiailized). A failing phase method is logged and skipped.
        /// </summary>
        public void Initialize()
        {
            if (_disposeStarted != 0)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            if (Interlocked.Exchange(ref _initializeStarted, 1) != 0)
            {
                throw new InvalidOperationException("Initialize has already been called.");
            }

            _logger = GetLogger();
            _appConfig = GetAppConfigObject();

            List<Entry<UtilityBase>> utilities;
            List<Entry<ServicePluginBase>> plugins;
            lock (_sync)
            {
                utilities = new List<Entry<UtilityBase>>(_utilities);
                plugins = new List<Entry<ServicePluginBase>>(_plugins);
            }

            var cfg = _appConfig;
            foreach (var u in utilities)
            {
                var item = u;
                RunPhase("utility", item.Name, "OnInitConfigObject", () => item.Item.InitConfigObject(cfg));
                RunPhase("utility", item.Name, "OnInit", () => item.Item.Init(item.Data));
            }

            foreach (var p in plugins)
            {
                var item = p;
                RunPhase("plugin", item.Name, "OnInitConfigObject", () => item.Item.InitConfigObject(cfg));
            }
            foreach (var p in plugins)
            {
                var item = p;
                RunPhase("plugin", item.Name, "OnInit", () => item.Item.Init(item.Data));
            }
            foreach (var p in plugins)
            {
                var item = p;
                RunPhase("plugin", item.Name, "OnInitiailized", () => item.Item.Initiailized());
            }
        }

        /// <summary>Blocks until ExitApplication is called, then disposes the host.</summary>
        public void Run()
        {
            _exit.Wait();
            Dispose();
        }

        /// <summary>Waits for the exit signal; true if it was set within the timeout (-1 waits forever).</summary>
        public bool WaitForExit(int millisecondsTimeout)
        {
            return _exit.Wait(millisecondsTimeout);
        }

        /// <summary>Sets the exit signal. Safe to call many times, from any thread. Does not dispose.</summary>
        public void ExitApplication()
        {
            _exit.Set();
        }

        /// <summary>The registered utility with this name, or null.</summary>
        public IUtility FindUtility(string name)
        {
            if (name == null)
            {
                return null;
            }
            lock (_sync)
            {
                foreach (var u in _utilities)
                {
                    if (string.Equals(u.Name, name, StringComparison.Ordinal))
                    {
                        return u.Item;
                    }
                }
            }
            return null;
        }

        /// <summary>The names of all registered plugins, in config order.</summary>
        public List<string> PluginNames
        {
            get
            {
                lock (_sync)
                {
                    return _plugins.ConvertAll(p => p.Name);
                }
            }
        }

        /// <summary>
        /// The handle of the registered plugin with this name, or null. All plugins are registered
        /// by LoadConfig, so <paramref name="group"/> and <paramref name="timeout"/> are not used.
        /// </summary>
        public PluginHandle FindPlugin(string name, string group = null, int timeout = 0)
        {
            if (name == null)
            {
                return null;
            }
            lock (_sync)
            {
                foreach (var p in _plugins)
                {
                    if (string.Equals(p.Name, name, StringComparison.Ordinal))
                    {
                        return p.Item.Handle;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Processes a notice synchronously. System notices go to OnProcessingAppNotice;
        /// other notice types are not supported.
        /// </summary>
        public NoticeResult SyncNotify(AppNotice notice)
        {
            if (notice == null)
            {
                throw new ArgumentNullException("notice");
            }
            if (notice.Type != NoticeType.System)
            {
                return new AppNoticeResult(false, "unsupported notice type: " + notice.Type, null);
            }

            try
            {
                return OnProcessingAppNotice(notice) ?? new AppNoticeResult(false, "no result", null);
            }
            catch (Exception ex)
            {
                Log(LoggerType.Error, "[UTBase] :: 处理系统消息 {0} 时出错: {1}\r\n{2}",
                    notice.Content == null ? "(null)" : notice.Content.Key.ToString(), ex.Message, ex);
                return new AppNoticeResult(false, ex.Message, null);
            }
        }

        /// <summary>Forwards to the logger created in Initialize. Never throws; false if not logged.</summary>
        public bool Log(LoggerType type, string msg, params object[] args)
        {
            var logger = _logger;
            if (logger == null)
            {
                return false;
            }
            try
            {
                return logger.Log(type, msg, args);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Disposes the host once; later calls do nothing.</summary>
        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposeStarted, 1) != 0)
            {
                return;
            }
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Sets the exit signal, then disposes the plugins and the disposable utilities
        /// (each in reverse registration order) and marks the host disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }
            Interlocked.Exchange(ref _disposeStarted, 1);
            ExitApplication();

            if (disposing)
            {
                List<Entry<UtilityBase>> utilities;
                List<Entry<ServicePluginBase>> plugins;
                lock (_sync)
                {
                    utilities = new List<Entry<UtilityBase>>(_utilities);
                    plugins = new List<Entry<ServicePluginBase>>(_plugins);
                }

                for (int i = plugins.Count - 1; i >= 0; i--)
                {
                    var item = plugins[i];
                    RunPhase("plugin", item.Name, "Dispose", () => item.Item.Dispose());
                }
                for (int i = utilities.Count - 1; i >= 0; i--)
                {
                    var item = utilities[i];
                    var disposable = item.Item as IDisposable;
                    if (disposable != null)
                    {
                        RunPhase("utility", item.Name, "Dispose", () => disposable.Dispose());
                    }
                }
            }

            _isDisposed = true;
        }

        private void RunPhase(string kind, string name, string phase, Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Log(LoggerType.Error, "[UTBase] :: {0} {1} 在 {2} 中出错: {3}\r\n{4}", kind, name, phase, ex.Message, ex);
            }
        }

        private static XmlNodeList SelectElements(XmlDocument doc, string xpath)
        {
            return doc.SelectNodes(xpath);
        }

        private static Entry<T> CreateEntry<T>(XmlElement element, string file) where T : class
        {
            string name = element.GetAttribute("name").Trim();
            string typeName = element.GetAttribute("type").Trim();
            if (name.Length == 0 || typeName.Length == 0)
            {
                throw new InvalidOperationException(string.Format(
                    "{0}: <{1}> needs the attributes name and type.", file, element.Name));
            }

            Type type = Type.GetType(typeName, true);
            var item = Activator.CreateInstance(type, nonPublic: true) as T;
            if (item == null)
            {
                throw new InvalidOperationException(string.Format(
                    "{0}: {1} '{2}' of type {3} does not derive from {4}.", file, element.Name, name, type.FullName, typeof(T).Name));
            }

            return new Entry<T> { Name = name, Data = GetData(element), Item = item };
        }

        /// <summary>The element's inner XML, trimmed; the CDATA text (trimmed) if the content is only CDATA.</summary>
        private static string GetData(XmlElement element)
        {
            bool onlyCData = false;
            var text = new System.Text.StringBuilder();
            foreach (XmlNode child in element.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.CDATA)
                {
                    onlyCData = true;
                    text.Append(child.Value);
                }
                else if (child.NodeType == XmlNodeType.Whitespace || child.NodeType == XmlNodeType.SignificantWhitespace
                         || child.NodeType == XmlNodeType.Comment)
                {
                    // ignored around CDATA
                }
                else
                {
                    onlyCData = false;
                    break;
                }
            }

            return onlyCData ? text.ToString().Trim() : element.InnerXml.Trim();
        }

        private static void CheckNames<T>(List<Entry<T>> added, List<Entry<T>> existing, string kind)
        {
            var names = new HashSet<string>(StringComparer.Ordinal);
            foreach (var e in existing)
            {
                names.Add(e.Name);
            }
            foreach (var e in added)
            {
                if (!names.Add(e.Name))
                {
                    throw new InvalidOperationException(string.Format("Duplicate {0} name '{1}'.", kind, e.Name));
                }
            }
        }
    }
}
