// Stand-in for the Command plugin, which commands the exam-client machines over the network (not part of
// this code). It opens no socket: it records each SendCommand and, once every plugin is up, tells all
// plugins that the message channel is ready (MessageChannelOk), as the real channel does when it opens.
using System.Collections.Generic;
using UTBase.Core;
using UTBase.Plugins;
using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Domain.Model;

namespace RALLAREN.Core.Plugins.Command
{
    public class CommandManagement : ServicePluginBase
    {
        /// <summary>
        /// 已发送的命令
        /// </summary>
        public List<NetCommandParams> SentCommands { get; } = new List<NetCommandParams>();

        protected override void OnInitiailized()
        {
            foreach (string name in Core.PluginNames)
            {
                Core.FindPlugin(name).SyncNotify(this, new AppNoticeContent((int)Notice4AllPlugin.MessageChannelOk, null));
            }
        }

        protected override void OnProcessAppNotice(PluginHandle sender, AppNoticeContent content, ref AppNoticeResult result)
        {
            if (content.Key == (int)Notice4Command.SendCommand)
            {
                lock (SentCommands)
                {
                    SentCommands.Add(content.Data as NetCommandParams);
                }
                result.ResetResult(true, "", null);
            }
            else if (content.Key != (int)Notice4AllPlugin.MessageChannelOk)
            {
                base.OnProcessAppNotice(sender, content, ref result);
            }
        }
    }
}
