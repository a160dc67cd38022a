using System;
using System.Collections.Generic;
using System.Xml;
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
                XmlElement ftpNode = doc.SelectSingleNode("configuration/ftps/ftp") as XmlElement;

                _ftp = new FtpInfo();
                _ftp.UserName = ftpNode.GetAttribute("user");
                _ftp.Password = ftpNode.GetAttribute("password");

                // 数据库的ip优先于本机ip
                IExamInfoBiz examInfoBiz = Core.FindUtility("ExamInfoDAO") as IExamInfoBiz;
                string serviceIp = examInfoBiz.GetServiceIP().Replace(" ", "");
                if (IpAddressHelper.IsIp(serviceIp))
                {
                    _ftp.IP = serviceIp;
                }
                else
                {
                    List<string> ipAddress = IpAddressHelper.GetIpAddressList();
                    _ftp.IP = ipAddress.Find(ip => ip != "127.0.0.1") ?? "127.0.0.1";
                }

                int port;
                if (!IpAddressHelper.FindFirstFreePort(ftpNode.GetAttribute("port").Split(','), out port))
                {
                    throw new Exception("系统FTP服务的端口被占用，FTP服务暂时不可用！");
                }
                _ftp.Port = port;
                Core.Log(LoggerType.Info, "[IndyFtp] :: FTP服务IP为{0},端口为:{1}", _ftp.IP, _ftp.Port);
            }
            catch (Exception ex)
            {
                _ftp = null;
                Core.Log(LoggerType.Error, "[IndyFtp] :: 初始化FTP服务失败!{0}", ex.Message);
            }
        }

        protected override void OnProcessAppNotice(PluginHandle sender, AppNoticeContent content, ref AppNoticeResult result)
        {
            switch (content.Key)
            {
                case (int)Notice4IndyFtp.GetExamDataFtp:
                    result.ResetResult(_ftp != null, "", CreateFtpInfo(_globalVars.AppDirs.ExamDataPath));
                    break;
                case (int)Notice4IndyFtp.GetDeployFtp:
                    result.ResetResult(_ftp != null, "", CreateFtpInfo(_globalVars.AppDirs.DeployPath));
                    break;
                default:
                    base.OnProcessAppNotice(sender, content, ref result);
                    break;
            }
        }

        /// <summary>
        /// 以指定根目录创建FTP描述信息
        /// </summary>
        private FtpInfo CreateFtpInfo(string rootPath)
        {
            if (_ftp == null)
            {
                return null;
            }
            return new FtpInfo { IP = _ftp.IP, Port = _ftp.Port, UserName = _ftp.UserName, Password = _ftp.Password, Path = rootPath };
        }
    }
}
