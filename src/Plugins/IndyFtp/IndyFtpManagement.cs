/*
 * Starts two FTP servers during plugin init, one rooted at the exam data folder and one at the
 * deploy folder, both using one account and one host address, and hands their connection details
 * to other plugins on request. OnInitConfigObject must supply IGlobalVars before OnInit, which
 * reads AppDirs from it. Each server lives in its own dependency-injection container kept in
 * _servers until Dispose stops it. A failure in OnInit is only logged; whichever FtpInfo was not
 * yet set stays null, and the matching notice then reports failure.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using FubarDev.FtpServer;
using FubarDev.FtpServer.AccountManagement;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.DependencyInjection;
using UTBase;
using UTBase.Core;
using UTBase.Plugins;
using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Domain.Contracts;
using RALLAREN.Core.Domain.Model;
using RALLAREN.Core.Widgets.Win32Helper;

namespace RALLAREN.Core.Plugins.IndyFtp
{
    /// <summary>
    /// IndyFtp 考试数据及部署FTP信息管理组件
    /// </summary>
    public class IndyFtpManagement : ServicePluginBase
    {
        private IGlobalVars _globalVars;
        private FtpInfo _ftp;
        private FtpInfo _examDataFtp;
        private FtpInfo _deployFtp;
        /// <summary>
        /// Each provider owns one running server; only servers that reached Ready are added.
        /// </summary>
        private readonly List<ServiceProvider> _servers = new List<ServiceProvider>();

        protected override void OnInitConfigObject(AppConfigObject cfgObj)
        {
            _globalVars = cfgObj as IGlobalVars;
        }

        protected override void OnInit(string data)
        {
            try
            {
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(data);
                // If the node is missing, ftpNode is null and the next line throws, which lands in
                // the catch below.
                XmlElement ftpNode = doc.SelectSingleNode("configuration/ftps/ftp") as XmlElement;

                _ftp = new FtpInfo();
                _ftp.UserName = ftpNode.GetAttribute("user");
                _ftp.Password = ftpNode.GetAttribute("password");

                // 数据库的ip优先于本机ip
                IExamInfoBiz examInfoBiz = Core.FindUtility("ExamInfoDAO") as IExamInfoBiz;
                // Spaces are stripped before checking the value; if the lookup or cast yields
                // null, the call throws into the catch.
                string serviceIp = examInfoBiz.GetServiceIP().Replace(" ", "");
                if (IpAddressHelper.IsIp(serviceIp))
                {
                    _ftp.IP = serviceIp;
                }
                else
                {
                    _ftp.IP = IpAddressHelper.GetIpAddressList().Find(ip => ip != "127.0.0.1") ?? "127.0.0.1";
                }

                // The attribute is a comma-separated candidate list, for example "21,2121"; the
                // same list is passed for both servers, and the deploy server is started after the
                // exam data server.
                string[] ports = ftpNode.GetAttribute("port").Split(',');
                _examDataFtp = StartFtpServer(ports, _globalVars.AppDirs.ExamDataPath);
                _deployFtp = StartFtpServer(ports, _globalVars.AppDirs.DeployPath);
            }
            catch (Exception ex)
            {
                Core.Log(LoggerType.Error, "[IndyFtp] :: 初始化FTP服务失败!{0}", ex.Message);
            }
        }

        protected override void OnProcessAppNotice(PluginHandle sender, AppNoticeContent content, ref AppNoticeResult result)
        {
            switch (content.Key)
            {
                case (int)Notice4IndyFtp.GetExamDataFtp:
                    // Success mirrors whether the server was started; the payload is its FtpInfo
                    // or null.
                    result.ResetResult(_examDataFtp != null, "", _examDataFtp);
                    break;
                case (int)Notice4IndyFtp.GetDeployFtp:
                    result.ResetResult(_deployFtp != null, "", _deployFtp);
                    break;
                default:
                    base.OnProcessAppNotice(sender, content, ref result);
                    break;
            }
        }

        /// <summary>
        /// 在列表中第一个空闲端口上启动以指定目录为根的FTP服务，返回其描述信息
        /// </summary>
        private FtpInfo StartFtpServer(string[] ports, string rootPath)
        {
            int port;
            // Throws when none of the candidate ports is free, so no server is started.
            if (!IpAddressHelper.FindFirstFreePort(ports, out port))
            {
                throw new Exception("系统FTP服务的端口被占用，FTP服务暂时不可用！");
            }
            var services = new ServiceCollection();
            // The folder becomes the FTP root, and the server binds to the chosen address and
            // port.
            services.Configure<DotNetFileSystemOptions>(opt => opt.RootPath = rootPath);
            services.Configure<FtpServerOptions>(opt => { opt.ServerAddress = _ftp.IP; opt.Port = port; });
            services.AddFtpServer(builder => builder.UseDotNetFileSystem());
            // One membership provider per server, accepting only the configured user name and
            // password.
            services.AddSingleton<IMembershipProvider>(new FtpMembershipProvider(_ftp.UserName, _ftp.Password));
            ServiceProvider server = services.BuildServiceProvider();
            // Blocks until the host has finished starting.
            server.GetRequiredService<IFtpServerHost>().StartAsync(CancellationToken.None).Wait();
            if (!server.GetRequiredService<IFtpServer>().Ready)
            {
                // A server that did not become ready is disposed at once and never added to
                // _servers.
                server.Dispose();
                throw new Exception(string.Format("FTP服务无法在{0}:{1}上启动！", _ftp.IP, port));
            }
            _servers.Add(server);
            Core.Log(LoggerType.Info, "[IndyFtp] :: FTP服务IP为{0},端口为:{1},根目录为:{2}", _ftp.IP, port, rootPath);
            // Returns a new object rather than _ftp, adding the chosen port and local root folder.
            return new FtpInfo { IP = _ftp.IP, Port = port, UserName = _ftp.UserName, Password = _ftp.Password, Path = rootPath };
        }

        protected override void Dispose(bool disposing)
        {
            foreach (ServiceProvider server in _servers)
            {
                // Stops each server, waiting for it, before disposing its container; clearing the
                // list makes a repeated Dispose skip the loop.
                server.GetRequiredService<IFtpServerHost>().StopAsync(CancellationToken.None).Wait();
                server.Dispose();
            }
            _servers.Clear();
            base.Dispose(disposing);
        }
    }
}
