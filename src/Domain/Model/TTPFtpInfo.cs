/*
 * Pairs an FTP descriptor with a flag saying whether it exists.
 */
namespace RALLAREN.Core.Domain.Model
{
    public class TTPFtpInfo
    {
        public FtpInfo TtpFtpInfo { get; set; }
        public bool IsExist { get; set; }
        
    }
}
