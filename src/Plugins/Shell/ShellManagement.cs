/*
 * Starts an external shell executable once the message channel reports ready, then watches it from
 * a background thread and shuts the whole application down when no process named "Shell" remains.
 * The executable's path comes from the config object, so `OnInitConfigObject` must run before the
 * notice arrives. The finalizer kills any process of that name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UTBase;
using UTBase.Core;
using UTBase.Plugins;
using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Widgets.Win32Helper;
using Thread = System.Threading.Thread;

namespace RALLAREN.Core.Plugins.Shell
{
    public class ShellManagement : ServicePluginBase
    {
        /// <summary>
        /// Milliseconds the monitor thread sleeps before each check.
        /// </summary>
        private int _checkInterval = 1000;
        private IGlobalVars _globalVars;
        private string _shellFile = string.Empty;

        protected override void OnInitConfigObject(AppConfigObject cfgObj)
        {
            // `cfgObj` must implement `IGlobalVars`; otherwise the `as` cast gives null and the
            // next line throws.
            _globalVars = cfgObj as IGlobalVars ;
            _shellFile = _globalVars.AppDirs .ShellExePath ;
        }

        //全局通知的插件基类的实现的虚函数系列..
        protected override void OnProcessAppNotice(PluginHandle sender, AppNoticeContent content,
            ref UTBase.Core.AppNoticeResult result)
        {
            switch (content.Key)
            {
                // Only this notice key triggers anything; every other key is ignored.
                case (int)Notice4AllPlugin.MessageChannelOk:
                    OnMessageChannelOk();
                    break;
                default:
                    break;
            }
        }

        #region 析构函数...
        ~ShellManagement()
        {
            //确保关闭该进程...
            ProcessUtils.KillProcess ("Shell");
        }
        #endregion
        private void OnMessageChannelOk()
        {
            // The shell is started before monitoring begins. The monitor sleeps one interval
            // before its first check, so a failed start is detected after about a second and ends
            // the application.
            RunShell();
            MonitorShell ();
        }

        #region 启动和监视Shell.exe进程....
        internal void RunShell()
        {
            try
            {
                Core .Log (LoggerType .Std ,"[Shell] :: 开始启动Shell。");
                //首先，清除之前的进程..
                ProcessUtils.KillProcess("Shell");
                ProcessStartInfo  psi= new ProcessStartInfo();
                psi.WorkingDirectory = Path.GetDirectoryName(_shellFile);
                psi.FileName = _shellFile;
                // Passes this process's id to the shell, e.g. id 4321 becomes "-p4321".
                psi.Arguments = string.Format("-p{0}", Process.GetCurrentProcess().Id);
                Process.Start(psi);
                Core.Log (LoggerType .Std ,"[Shell] :: Shell已经启动。");
            }
            catch (Exception ex)
            {
                Core.Log (LoggerType.Error ,"[Shell] ::Shell启动失败， {0}。",ex.StackTrace );
            }
        }

        internal void MonitorShell()
        {
            //Shell沙盒监视线程...
            Thread t=new Thread(()=>
            {
                try
                {
                    Core .Log (LoggerType.Std ,"[Shell] :: 开启监视Shell。");
                    // Polling stops once the plugin is disposed or the shell is found missing.
                    while (!IsDisposed )
                    {
                        Thread.Sleep(_checkInterval);
                        // The check is by process name alone, so any running process called
                        // "Shell" keeps the application alive.
                        if (Process.GetProcessesByName("Shell").Length == 0)
                        {
                            Core .Log (LoggerType.Warn,"[Shell] :: 发现Shell.exe进程不存在，开启退出所有程序。");
                            Core.ExitApplication ();
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                  Core .Log (LoggerType.Std ,"[Shell] :: 监控Shell线程中发生异常!{0}",ex.StackTrace );
                }
            });
            // As a background thread, the monitor does not keep the application running at exit.
            t.IsBackground = true;
            t.Start();
        }

        #endregion
    }
}
