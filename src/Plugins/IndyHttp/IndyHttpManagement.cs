/*
 * Launches an external HTTP deployment server and tells other plugins where it listens.
 * OnInitConfigObject builds the tool's paths, and OnInit uses them. OnInit kills any running
 * process with the tool's name and picks an IP and a free port. It then rewrites the tool's
 * app.xml only when values differ and starts the executable with this process's id. The chosen
 * HttpInfo is returned through the GetDeployHttp notice. Any startup failure shows a message and
 * exits the application.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Xml;

using UTBase;
using UTBase.Plugins;

using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Domain.Model;
using RALLAREN.Core.Domain.Contracts;
using RALLAREN.Core.Widgets.Win32Helper;

namespace RALLAREN.Core.Plugins.IndyHttp
{
    /// <summary>
    /// IndyHttp 部署服务管理组件
    /// </summary>
    public class IndyHttpManagement : ServicePluginBase
    {
        #region 字段
        /// <summary>
        /// These fields stay null or empty until OnInitConfigObject runs, and OnInit depends on
        /// them, so a missing tool path makes File.Exists fail and startup abort.
        /// </summary>
        IGlobalVars _globalVars;
        string _toolPath = string.Empty;
        string _toolFile = string.Empty;
        string _toolCfgFile = string.Empty;
        /// <summary>
        /// Null until OnInit reaches the IP step; the GetDeployHttp notice hands out this same
        /// object.
        /// </summary>
        HttpInfo _deployHttp;
        #endregion

        protected override void OnInitConfigObject(AppConfigObject cfgObj)
        {
            // The cast uses "as", so a config object that is not IGlobalVars leaves _globalVars
            // null and the next line throws.
            _globalVars = cfgObj as IGlobalVars;
            _toolPath = Path.Combine(_globalVars.AppDirs.ToolsPath, "IndyHttp");
            _toolFile = Path.Combine(_toolPath, "HttpS.exe");
            _toolCfgFile = Path.Combine(_toolPath, "app.xml");
        }

        protected override void OnInit(string data)
        {
            try
            {
                this.Core.Log(LoggerType.Info, "[IndyHTTP] :: IndyHttp开始启动。");
                if (File.Exists(_toolFile) == false)
                {
                    throw new Exception(string.Format("[IndyHTTP] ::IndyHttp启动失败， 文件{0}没有找到。", _toolFile));
                }
                //遍历是否已经有IndyHttp服务，有的话就杀死了，然后启动配置后的新的服务。
                var strName = Path.GetFileNameWithoutExtension(_toolFile);
                // Matches processes by the executable name without extension, e.g. "HttpS", so any
                // stale copy is killed and the thread pauses briefly before the new one is
                // launched.
                Process[] aPro = Process.GetProcessesByName(strName);
                if (aPro.Length > 0)
                {
                    ProcessUtils.KillProcess(strName);
                    Thread.Sleep(500);
                }

                var doc = new XmlDocument();
                doc.XmlResolver = null;
                // The port list comes from the configuration/https/http node; if that node is
                // absent, httpNode is null and reading its port attribute throws into the catch
                // below.
                doc.LoadXml(data);

                XmlNode httpNode = doc.SelectSingleNode("configuration/https/http");
                //创建http描述信息
                _deployHttp = new HttpInfo();

                // 数据库的ip优先于本机ip
                IExamInfoBiz examInfoBiz = Core.FindUtility("ExamInfoDAO") as IExamInfoBiz;
                string serviceIp = examInfoBiz.GetServiceIP().Replace(" ", "");

                if (IpAddressHelper.IsIp(serviceIp))
                {
                    _deployHttp.IP = serviceIp;
                }
                else
                {
                    List<string> ipAddress = IpAddressHelper.GetIpAddressList();
                    string localhost = "127.0.0.1";

                    _deployHttp.IP = ipAddress.Find(delegate(string s)
                    {
                        return s != localhost;
                    });

                    if (_deployHttp.IP == null)
                    {
                        _deployHttp.IP = localhost;
                    }
                }

                // Candidate ports are tried in listed order, e.g. "8080,8081" yields 8081 only
                // when 8080 is busy.
                string[] ports = httpNode.Attributes["port"].Value.Split(',');
                int port = 0;
                if (!IpAddressHelper.FindFirstFreePort(ports, out port))
                {
                    throw new Exception("系统部署服务的端口被占用，部署服务暂时不可用！");
                }

                _deployHttp.Port = port;
                // The config file is written before the process starts, so the launched server
                // sees the chosen host, port and site path.
                ResetHttpCfg();
                StartHttpServer();
            }
            catch (Exception ex)
            {
                // Every failure in the try block ends here: the stack trace is logged, a message
                // is shown synchronously, and the application exits.
                this.Core.Log(LoggerType.Info, "[IndyHTTP] :: 启动Http失败!{0}", ex.StackTrace);

                //退出系统
                var notice = new UTBase.Core.AppNotice(NoticeType.System, 0, this, null, new UTBase.Core.AppNoticeContent(UTBase.Core.AppNoticeType.ShowMessage, "启动Http部署服务失败：" + ex.Message, null));
                this.Core.SyncNotify(notice);
                this.Core.ExitApplication();
            }
        }

        protected override void OnProcessAppNotice(PluginHandle sender, UTBase.Core.AppNoticeContent content, ref UTBase.Core.AppNoticeResult result)
        {
            // Any other notice key is passed to the base class.
            if (content.Key == (int)Notice4IndyHttp.GetDeployHttp)
            {
                result.ResetResult(true, "", _deployHttp);
            }
            else
            {
                base.OnProcessAppNotice(sender, content, ref result);
            }
        }

        /// <summary>
        /// 从节点构建http对象
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private HttpInfo CreateHttpByNode(XmlNode node)
        {
            HttpInfo http = new HttpInfo();

            //取ip地址
            List<String> ipAddress = IpAddressHelper.GetIpAddressList();
            string localhost = "127.0.0.1";

            // Uses the same local-address fallback as OnInit but skips the database service IP.
            http.IP = ipAddress.Find(ip => ip != localhost);

            if (http.IP == null)
            {
                http.IP = localhost;
            }

            string[] ports = node.Attributes["port"].Value.Split(',');
            int port = 0;

            if (!IpAddressHelper.FindFirstFreePort(ports, out port))
            {
                throw new Exception("系统部署服务的端口被占用，部署服务暂时不可用！");
            }
            http.Port = port;
            return http;
        }

        /// <summary>
        /// 更改Https程序的配置文件。
        /// </summary>
        private void ResetHttpCfg()
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(_toolCfgFile);

            XmlNode configNode = doc.SelectSingleNode("configuration");
            XmlElement httpNode = configNode.SelectSingleNode("http") as XmlElement;

            // When host, port and sitepath already match, the method returns early and leaves
            // app.xml untouched.
            if (httpNode.GetAttribute("host").Equals(_deployHttp.IP) &&
                httpNode.GetAttribute("port").Equals(_deployHttp.Port.ToString()) && 
                httpNode.GetAttribute("sitepath").Equals(_globalVars.AppDirs.SitePath))
            {
                return;
            }

            httpNode.SetAttribute("host", _deployHttp.IP);
            httpNode.SetAttribute("port", _deployHttp.Port.ToString());

            //服务器目录就修改为单机服务安装目录，而不再是配置的目录那样
            httpNode.SetAttribute("sitepath",_globalVars.AppDirs.SitePath);                        
                
            doc.Save(_toolCfgFile);
        }

        /// <summary>
        /// 启动Https服务程序，并将当前程序的 pid 传递到Https程序，以便Https程序监控此ut程序，退出时将自己关闭。
        /// </summary>
        internal void StartHttpServer()
        {
            Core.Log(LoggerType.Info, "[IndyHTTP] :: 启动Https,IP为{0},端口为:{1}", _deployHttp.IP, _deployHttp.Port);

            ProcessStartInfo sinfo = new ProcessStartInfo();
            sinfo.FileName = _toolFile;
            // The current process id is the only argument; the launched server uses it to watch
            // this program and close itself when it exits.
            sinfo.Arguments = Process.GetCurrentProcess().Id.ToString();
            sinfo.WindowStyle = ProcessWindowStyle.Hidden;

            // Process.Start does not wait for the server to be ready, so the following log line
            // only confirms the launch.
            Process.Start(sinfo);

            Core.Log(LoggerType.Info, "[IndyHTTP] :: IndyHttp已经启动。");
        }
    }
}
