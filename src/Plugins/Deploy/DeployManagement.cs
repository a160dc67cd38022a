/*
 * Answers deployment requests from exam clients that arrive as plugin notices. At configuration
 * time it picks the installer and update files from the deploy folder and takes the client version
 * from the update file name. After initialization it fetches FTP and HTTP endpoints from the
 * IndyFtp and IndyHttp plugins and rebuilds the self-extracting UTInstaller.exe.
 * OnProcessAppNotice then sends each notice key to a handler that copies these cached endpoints
 * and file names into the result, or passes EcpId work to ExamClientMapManage under a shared lock.
 * If an endpoint field is left null, its handlers throw inside their try blocks and report
 * failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UTBase;
using UTBase.Core;
using UTBase.Plugins;
using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Domain.Contracts;
using RALLAREN.Core.Domain.Model;
using RALLAREN.Core.Widgets.Win32Helper;
using System.Text;
using System.Diagnostics;

namespace RALLAREN.Core.Plugins.Deploy
{
    public class DeployManagement : ServicePluginBase
    {
        /// <summary>
        /// Static, so every instance shares it; it keeps the EcpId lookup, free-number search and
        /// append as one step across concurrent notices.
        /// </summary>
        private static object _syncRoot = new Object();
        /// <summary>
        /// Bare file names from the deploy folder; empty when no match is found.
        /// </summary>
        private string _setupFileName = String.Empty;
        private string _upgradeFileName = String.Empty;
        private string _clientVersion = String.Empty;
        private IGlobalVars _globalVars;

        private IPluginHandle _ftpPlugin;
        private IPluginHandle _httpPlugin;

        private FtpInfo _deployFtp;
        private FtpInfo _examdataFtp;
        private HttpInfo _deployHttp;

        private IExamInfoBiz _examInfoBiz;

        private ExamInfo.TaskInfo _curTaskInfo;

        #region OnInit-事件
        protected override void OnInitConfigObject(AppConfigObject cfgObj)
        {
            _globalVars = cfgObj as IGlobalVars;
            // Loads the EcpId map file into the static helper; it must be in place before any
            // GetEcpId or SetEcpId notice arrives.
            ExamClientMapManage.Initialize(_globalVars.AppDirs.ExamClientMapPath);

            var deployDir = new DirectoryInfo(_globalVars.AppDirs.DeployPath);

            // Only the first match in the order GetFiles returns is used when several setup files
            // exist.
            var fsSetups = deployDir.GetFiles("ExamClient_Setup*.exe");
            _setupFileName = fsSetups.Length > 0 ? fsSetups[0].Name : "";

            var  fsUpdates= deployDir.GetFiles("*.update");
            // Falls back to the setup name, so the upgrade path and version still resolve without
            // an .update file. The version is the last underscore-separated part with the
            // extension removed: "ExamClient_Setup_5.3.1.update" splits into three parts, the last
            // is "5.3.1.update", and the version is "5.3.1". With neither file present, the empty
            // name splits to one empty part, so the version is "".
            _upgradeFileName = fsUpdates.Length > 0 ? fsUpdates[0].Name : _setupFileName;

            //从文件名分解
            _clientVersion = _upgradeFileName.Split('_')[_upgradeFileName.Split('_').Length - 1]
                                             .Replace(".update", "").Replace(".exe", "");
        }

        protected override void OnInitiailized()
        {
            // Cast with as, so an unregistered utility leaves this null and the TTP handler then
            // fails inside its catch.
            _examInfoBiz = Core.FindUtility("ExamInfoDAO") as IExamInfoBiz;

            //初始化，从整合配置文件的变量读取FTP的信息及HTTP的信息
            _ftpPlugin = this.Core.FindPlugin("IndyFtp", "IndyFtp", 2001);
            // Each endpoint is stored only when the call reports success with a non-null object;
            // as leaves the field null if the object has another type.
            var result = _ftpPlugin.SyncNotify(this, new AppNoticeContent((int)Notice4IndyFtp.GetDeployFtp, null, null));
            if (result.Result && result.ResultObj != null)
            {
                _deployFtp = result.ResultObj as FtpInfo;
            }

            // The exam-data FTP is used only for the TTP reply.
            result = _ftpPlugin.SyncNotify(this, new AppNoticeContent((int)Notice4IndyFtp.GetExamDataFtp, null, null));
            if (result.Result && result.ResultObj != null)
            {
                _examdataFtp = result.ResultObj as FtpInfo;
            }

            //获取Http插件中的数据
            _httpPlugin = this.Core.FindPlugin("IndyHttp", "IndyHttp", 2001);
            // The deploy HTTP endpoint supplies both the site URL reply and the IP written into
            // the installer ini.
            result = _httpPlugin.SyncNotify(this, new AppNoticeContent((int)Notice4IndyHttp.GetDeployHttp, null, null));
            if (result.Result && result.ResultObj != null)
            {
                _deployHttp = result.ResultObj as HttpInfo;
            }

            // Runs after _deployHttp is fetched because the ini needs its IP; if it is null the
            // build throws, is logged, and no installer is produced.
            CreateDeployFile();
        }
        #endregion

        #region 处理请求
        protected override void OnProcessAppNotice(PluginHandle sender, AppNoticeContent content, ref AppNoticeResult result)
        {
            // Keys not handled here go to the base class, and the method returns without further
            // work.
            switch (content.Key)
            {
                case (int)Notice4Deploy.GetClientFtpInfo:
                    OnGetClientFtpInfo(ref result);
                    break;
                case (int)Notice4Deploy.GetDeployFtpInfo:
                    OnGetDeployFtpInfo(ref result);
                    break;
                case (int)Notice4Deploy.GetEcpId:
                    // Candidate identifiers for one client, tried in order when looking up its
                    // number.
                    var keys = content.Data as string[];
                    OnGetGetEcpId(keys, ref result);
                    break;
                case (int)Notice4Deploy.SetEcpId:
                    var reqParams = content.Data as SetEcpIdParams;
                    OnSetEcpId(reqParams.EcpKey, reqParams.EcpId, ref result);
                    break;
                case (int)Notice4Deploy.GetClientVersionInfo:
                    OnGetClientVersionInfo(ref result);
                    break;
                case (int)Notice4Deploy.GetClientUpgradeInfo:
                    OnGetClientUpgradeInfo(ref result);
                    break;
                case (int)Notice4Deploy.GetDeploySiteUrl:
                    OnGetDeploySiteUrl(ref result);
                    break;
                case (int)Notice4Deploy.GetIsTTPExistCmd:
                    OnIsTTPExistCmd(ref result);
                    break;
                case (int)Notice4Deploy.GetLocalIp:
                    GetLocalIp(ref result);
                    break;
                case (int)Notice4Deploy.SetLocalIp:
                    // The address arrives as the text form of the notice data.
                    string ip = content.Data.ToString();
                    SetLocalIp(ref result, ip);
                    break;
                default:
                    base.OnProcessAppNotice(sender, content, ref result);
                    return;
            }
        }

        /// <summary>
        /// 是否下载ttp
        /// </summary>
        /// <param name="result"></param>
        private void OnIsTTPExistCmd(ref AppNoticeResult result)
        {
            try
            {
                // A failure to read the current task lands in the catch and yields a failed
                // result.
                _curTaskInfo = _examInfoBiz.GetCurrentTask();

                // Exam-data FTP credentials combined with the TTP path relative to the FTP root.
                FtpInfo ftp = new FtpInfo
                {
                    IP = _examdataFtp.IP,
                    Port = _examdataFtp.Port,
                    UserName = _examdataFtp.UserName,
                    Password = _examdataFtp.Password,
                    Path = _globalVars.AppDirs.GetTTPFileRelativePath()
                };

                var ttpftpInfo = new TTPFtpInfo();
                ttpftpInfo.TtpFtpInfo = ftp;
                // IsExist is set to true whenever this point is reached.
                ttpftpInfo.IsExist = true;

                result.ResetResult(true, "获取ttp信息成功", ttpftpInfo);
                Core.Log(LoggerType.Info, "[Deploy] :: 考试机获取到的ttp信息为:{0}", ftp.Path);
            }
            catch (Exception ex)
            {
                Core.Log(LoggerType.Error, "[Deploy] :: 获取ttp信息失败。Msg:{0}/StackTrace:{1}", ex.Message, ex.StackTrace);
                result.ResetResult(false, "获取ttp信息失败!", null);
            }
        }


        /// <summary>
        /// 获取部署站点地址
        /// </summary>
        /// <param name="result"></param>
        private void OnGetDeploySiteUrl(ref AppNoticeResult result)
        {
            try
            {
                result.ResetResult(true, "", _deployHttp.Port == 80 ? string.Format("http://{0}", _deployHttp.IP) :
                                                                      string.Format("http://{0}:{1}", _deployHttp.IP, _deployHttp.Port));
            }
            catch (Exception ex)
            {
                Core.Log(LoggerType.Error, "[Deploy] :: 获取部署站点信息失败。Msg:{0}/StackTrace:{1}", ex.Message, ex.StackTrace);
                result.ResetResult(false, "获取部署站点信息失败!", null);
            }
        }

        /// <summary>
        /// 创建5.3UTInstaller.exe的部署文件
        /// </summary>
        private void CreateDeployFile()
        {
            Core.Log(LoggerType.Info, "[Deploy] :: 开始生成部署文件");
            try
            {
                // Removed first, so a build that stops early leaves no file at this path rather
                // than the previous installer.
                if (File.Exists(_globalVars.AppDirs.UTInstallerExeWebSitePath)) File.Delete(_globalVars.AppDirs.UTInstallerExeWebSitePath);

                var ini = new IniFiles(_globalVars.AppDirs.UTInstallerIniPath);
                // Records the deploy HTTP IP and the command-channel port for UTInstaller.
                ini.WriteString("Service", "IP", _deployHttp.IP);
                ini.WriteString("Service", "Port", RALLAREN.Core.Domain.Common.ConstVars.CmdChannelPort.ToString());
                ini.WriteString("Service", "Password", "no");

                var tmpFilePath = Path.Combine(_globalVars.AppDirs.CorePath, "temp.7z");
                var tmpBatPath = Path.Combine(_globalVars.AppDirs.CorePath, "7za.bat");

                // First batch command: 7za adds (a) every file in the UTInstaller folder to
                // temp.7z at maximum compression (-mx9).
                var strArg = string.Format("\"{0}\" a  -mx9 \"{1}\" \"{2}\\*\" ",
                                _globalVars.AppDirs.SevenZaPath ,
                                tmpFilePath,
                                _globalVars.AppDirs.UTInstallerPath);

                // Puts the archive command first, then a binary copy joining the SFX module,
                // temp.7z and the config file in that order into the website exe.
                strArg = string.Format("{4}\r\n copy /b \"{0}\" + \"{1}\" + \"{2}\" \"{3}\"",
                                             _globalVars.AppDirs.SevenzSsfxPath,
                                             tmpFilePath,
                                             _globalVars.AppDirs.UTInstallerCfgPath,
                                             _globalVars.AppDirs.UTInstallerExeWebSitePath,
                                             strArg);

                // Both commands go into one batch file. The temp files are deleted as soon as the
                // call returns, so the call must not return before the batch has finished.
                File.WriteAllText(tmpBatPath, strArg, Encoding.Default);
                RALLAREN.Core.Widgets.Win32Helper.ProcessUtils.WinExecAndWait32(tmpBatPath, strArg, ProcessWindowStyle.Hidden);
                File.Delete(tmpBatPath);
                File.Delete(tmpFilePath);
            }
            catch (Exception ex)
            {
                // Build errors are only logged; the completion message below is logged either way.
                Core.Log(LoggerType.Error, "[Deploy] :: 初始化UTInstaller.exe失败。Msg:{0}/StackTrace:{1}", ex.Message, ex.StackTrace);
            }
            Core.Log(LoggerType.Info, "[Deploy] :: 部署文件生成完毕");
        }

        /// <summary>
        /// 获取客户端部署FTP
        /// </summary>
        private void OnGetClientFtpInfo(ref AppNoticeResult result)
        {
            try
            {
                // Reuses the version handler, then replaces ResultObj with just its FTP info and
                // keeps its flag and message. On failure ResultObj is "", so as yields null and
                // the failed result stands.
                OnGetClientVersionInfo(ref result);
                var versionInfo = result.ResultObj as ClientVersionInfo;
                if (versionInfo != null)
                {
                    result.ResetResult(result.Result, result.Message, versionInfo.ClientFtpInfo);
                }
            }
            catch (Exception ex)
            {
                Core.Log(LoggerType.Error, "[Deploy] :: 获取部署FTP失败，msg:{0}", ex.StackTrace);
                result.ResetResult(false, ex.Message, "");
            }
        }

        /// <summary>
        /// 获取部署FTP
        /// </summary>
        private void OnGetDeployFtpInfo(ref AppNoticeResult result)
        {
            try
            {
                // Path is the local deploy directory, unlike the version replies, which send a
                // bare file name.
                var ftpInfo = new FtpInfo
                {
                    IP = _deployFtp.IP,
                    Port = _deployFtp.Port,
                    UserName = _deployFtp.UserName,
                    Password = _deployFtp.Password,
                    Path = _globalVars.AppDirs.DeployPath
                };
                result.ResetResult(true, "获取ftp信息成功", ftpInfo);
            }
            catch (Exception ex)
            {
                Core.Log(LoggerType.Error, "[Deploy] :: 获取ftp信息失败,msg:{0}", ex.Message);
                result.ResetResult(false, "获取ftp信息失败", "");
            }
        }
        private void OnGetGetEcpId(string[] keys, ref AppNoticeResult result)
        {
            try
            {
                string ecpId = "";
                // Takes the same lock as OnSetEcpId, so a number cannot be handed out while
                // another request is reassigning one.
                lock (_syncRoot)
                {
                    ecpId = ExamClientMapManage.AssignEcpId(keys);
                    result.ResetResult(true, "", ecpId);
                }
                // Logged after the lock is released, listing all keys with the number they
                // received.
                Core.Log(LoggerType.Info, "[Deploy] :: 考试机({0})获取考试机号为:{1}",
                                          string.Join(",", keys),
                                          ecpId);
            }
            catch (Exception ex)
            {
                Core.Log(LoggerType.Error, "[Deploy] :: 获取{0}的考试机号出错，msg:{1}", string.Join("|", keys), ex.Message);
                result.ResetResult(false, ex.Message, "");

            }
        }

        private void GetLocalIp(ref AppNoticeResult result)
        {
            try
            {
                // Returns the whole list of local addresses rather than one chosen address.
                List<string> ipList = IpAddressHelper.GetIpAddressList();
                result.ResetResult(true, "获取本地IP成功", ipList);
            }
            catch (Exception ex)
            {
                Core.Log(LoggerType.Error, "[Deploy] :: 获取本地IP失败。Msg:{0}/StackTrace:{1}", ex.Message, ex.StackTrace);
                result.ResetResult(false, "获取本地IP失败!", null);
            }
        }

        private void SetLocalIp(ref AppNoticeResult result, string localIp)
        {
            try
            {
                // Looks up the ExamInfoDAO utility again and stores the chosen IP through it.
                var dao = Core.FindUtility("ExamInfoDAO") as IExamInfoBiz;
                dao.SetServiceIP(localIp);
                result.ResetResult(true, "设置成功！", localIp);
            }
            catch (Exception ex)
            {
                Core.Log(LoggerType.Error, "[Deploy] :: 获取部署站点信息失败。Msg:{0}/StackTrace:{1}", ex.Message, ex.StackTrace);
                result.ResetResult(false, "获取部署站点信息失败!", null);
            }
        }

        private void OnSetEcpId(string ecpKey, string ecpId, ref AppNoticeResult result)
        {
            try
            {
                // UpdateEcpId rewrites the whole map file, so it runs under the lock shared with
                // assignment.
                lock (_syncRoot)
                {
                    ExamClientMapManage.UpdateEcpId(ecpKey, ecpId);
                    result.ResetResult(true, "", "");
                }
                Core.Log(LoggerType.Info, "[Deploy] :: 考试机({0})的考试机号更改为:{1}",
                                          ecpKey,
                                          ecpId);
            }
            catch (Exception ex)
            {
                Core.Log(LoggerType.Error, "[Deploy] :: 考试机{0}更改为考试机号{1}出错，msg:{2}",
                                           ecpKey, ecpId, ex.Message);

                result.ResetResult(false, ex.Message, "");
            }
        }
        private void OnGetClientVersionInfo(ref AppNoticeResult result)
        {
            try
            {
                // Deploy FTP credentials whose Path is only the setup file name found at
                // configuration time.
                var ftpInfo = new FtpInfo
                {
                    IP = _deployFtp.IP,
                    Port = _deployFtp.Port,
                    UserName = _deployFtp.UserName,
                    Password = _deployFtp.Password,
                    Path = _setupFileName
                };

                var versionInfo = new ClientVersionInfo
                {
                    ClientFtpInfo = ftpInfo,
                    Version = _clientVersion
                };
                result.ResetResult(true, "获取版本信息成功", versionInfo);
                Core.Log(LoggerType.Info, "[Deploy] :: 考试机获取到的版本信息为:{0}", _clientVersion);
            }
            catch (Exception ex)
            {
                Core.Log(LoggerType.Error, "[Deploy] :: 获取版本信息失败,msg:{0}", ex.Message);
                result.ResetResult(false, "获取版本信息失败", "");
            }
        }

        private void OnGetClientUpgradeInfo(ref AppNoticeResult result)
        {
            try
            {
                // Differs from the version reply only in Path: the .update file, or the setup file
                // when no .update exists.
                var ftpInfo = new FtpInfo
                {
                    IP = _deployFtp.IP,
                    Port = _deployFtp.Port,
                    UserName = _deployFtp.UserName,
                    Password = _deployFtp.Password,
                    Path = _upgradeFileName
                };

                var versionInfo = new ClientVersionInfo
                {
                    ClientFtpInfo = ftpInfo,
                    Version = _clientVersion
                };
                result.ResetResult(true, "获取版本信息成功", versionInfo);
                Core.Log(LoggerType.Info, "[Deploy] :: 考试机获取到的版本信息为:{0}", _clientVersion);
            }
            catch (Exception ex)
            {
                Core.Log(LoggerType.Error, "[Deploy] :: 获取版本信息失败,msg:{0}", ex.Message);
                result.ResetResult(false, "获取版本信息失败", "");
            }
        }
        #endregion
    }

}
