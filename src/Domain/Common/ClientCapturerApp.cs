/*
 * Command codes for capturer-related client operations: sync, fetch FTP, import.
 */
namespace RALLAREN.Core.Domain.Common
{
    public enum ClientCapturerApp
    {
        SyncCapturerInfo = 0,
        GetCapturerFtp = 1,
        ImpCapturerInfo = 2,
    }
}
