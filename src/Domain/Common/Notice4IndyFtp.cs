/*
 * FTP command codes, numbered just above Notice4App.Notice4IndyFtp (150001).
 */
namespace RALLAREN.Core.Domain.Common
{
    public enum Notice4IndyFtp
    {
        GetExamDataFtp = 150002,
        GetDeployFtp = 150003,
        RestartFtpSrv = 150004,
    }
}
