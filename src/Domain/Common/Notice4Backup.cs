/*
 * Backup command codes numbered 0 to 3, outside the Notice4App block scheme.
 */
namespace RALLAREN.Core.Domain.Common
{
    public enum Notice4Backup
    {
        SetBackupPath = 0,
        StartBackup = 1,
        GetExportPath = 2,
        GetExportState = 3,
    }
}
