/*
 * Deploy command codes that run in one contiguous block from 100002 to 100012, directly above
 * Notice4App.Notice4Deploy.
 */
namespace RALLAREN.Core.Domain.Common
{
    /// <summary>
    /// 考务配置主备机通知命令
    /// </summary>
    public enum Notice4Deploy
    {
        /// <summary>
        /// 重置UTP考试系统
        /// </summary>
        Reset = 100002,

        /// <summary>
        /// 获取本机FTP信息
        /// </summary>
        GetClientFtpInfo = 100003,

        /// <summary>
        /// From here the members carry no docs; several come as Get/Set pairs over one value
        /// (EcpId, LocalIp).
        /// </summary>
        GetDeployFtpInfo = 100004,

        GetEcpId = 100005,

        SetEcpId = 100006,

        GetClientVersionInfo = 100007,

        GetClientUpgradeInfo = 100008,

        GetDeploySiteUrl = 100009,

        GetIsTTPExistCmd = 100010,

        GetLocalIp = 100011,

        SetLocalIp = 100012
    }
}
