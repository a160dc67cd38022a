// Stand-in for the UTBase plugin framework (outside code, not part of this product).
// Service plugins and the handles through which they receive notices.
using System;
using UTBase.Core;

namespace UTBase.Plugins
{
    /// <summary>Handle of a registered plugin.</summary>
    public interface IPluginHandle
    {
        string Name { get; }

        NoticeResult SyncNotify(object sender, AppNoticeContent content);
    }

    /// <summary>Handle wrapping one registered plugin. Notices run synchronously on the caller's thread.</summary>
    public class PluginHandle : IPluginHandle
    {
        private readonly ServicePluginBase _plugin;

        internal PluginHandle(ServicePluginBase plugin)
        {
            _plugin = plugin;
        }

        public string Name
        {
            get { return _plugin.Name; }
        }

        internal ServicePluginBase Plugin
        {
            get { return _plugin; }
        }

        public NoticeResult SyncNotify(object sender, AppNoticeContent content)
        {
            if (_plugin.IsDisposedInternal)
            {
                return new AppNoticeResult(false, "插件已释放:" + Name, null);
            }

            var result = new AppNoticeResult(false, "", null);
            var senderPlugin = sender as ServicePluginBase;
            PluginHandle senderHandle = senderPlugin == null ? null : senderPlugin.Handle;

            try
            {
                _plugin.ProcessAppNotice(senderHandle, content, ref result);
            }
            catch (Exception ex)
            {
                var core = _plugin.Host;
                if (core != null)
                {
                    core.Log(LoggerType.Error, "[UTBase] :: 插件 {0} 处理消息 {1} 时出错: {2}\r\n{3}",
                        Name, content == null ? "(null)" : content.Key.ToString(), ex.Message, ex);
                }
                return new AppNoticeResult(false, ex.Message, null);
            }

            return result ?? new AppNoticeResult(false, "插件没有返回结果", null);
        }
    }

    /// <summary>Base class of all service plugins. The host calls the protected phase methods.</summary>
    public abstract class ServicePluginBase : IDisposable
    {
        private volatile bool _isDisposed;

        /// <summary>The host that registered this plugin.</summary>
        protected CoreBase Core
        {
            get { return Host; }
        }

        /// <summary>Name under which the plugin is registered.</summary>
        public string Name { get; private set; }

        protected bool IsDisposed
        {
            get { return _isDisposed; }
        }

        internal bool IsDisposedInternal
        {
            get { return _isDisposed; }
        }

        internal CoreBase Host { get; private set; }

        internal PluginHandle Handle { get; private set; }

        /// <summary>Called by the host when it registers the plugin.</summary>
        internal void Attach(CoreBase host, string name)
        {
            Host = host;
            Name = name;
            Handle = new PluginHandle(this);
        }

        internal void InitConfigObject(AppConfigObject cfgObj)
        {
            OnInitConfigObject(cfgObj);
        }

        internal void Init(string data)
        {
            OnInit(data);
        }

        internal void Initiailized()
        {
            OnInitiailized();
        }

        internal void ProcessAppNotice(PluginHandle sender, AppNoticeContent content, ref AppNoticeResult result)
        {
            OnProcessAppNotice(sender, content, ref result);
        }

        protected virtual void OnInitConfigObject(AppConfigObject cfgObj)
        {
        }

        protected virtual void OnInit(string data)
        {
        }

        protected virtual void OnInitiailized()
        {
        }

        protected virtual void OnProcessAppNotice(PluginHandle sender, AppNoticeContent content, ref AppNoticeResult result)
        {
            result.ResetResult(false, "不支持的消息:" + content.Key, null);
        }

        /// <summary>Disposes the plugin; later calls do nothing.</summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            _isDisposed = true;
        }
    }
}
