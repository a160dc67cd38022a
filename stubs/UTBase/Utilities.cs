// Stand-in for the UTBase plugin framework (outside code, not part of this product).
// Base class of utilities (shared services looked up with CoreBase.FindUtility).

namespace UTBase.Utilities
{
    /// <summary>Base class of utilities. The host calls the protected phase methods.</summary>
    public abstract class UtilityBase : IUtility
    {
        /// <summary>Name under which the utility is registered.</summary>
        public string Name { get; private set; }

        /// <summary>The configuration object; set by the host before OnInitConfigObject.</summary>
        protected AppConfigObject AppConfigObj { get; private set; }

        internal void Attach(string name)
        {
            Name = name;
        }

        internal void InitConfigObject(AppConfigObject cfgObj)
        {
            AppConfigObj = cfgObj;
            OnInitConfigObject(cfgObj);
        }

        internal void Init(string data)
        {
            OnInit(data);
        }

        protected virtual void OnInitConfigObject(AppConfigObject cfgObj)
        {
        }

        protected virtual void OnInit(string data)
        {
        }
    }
}
