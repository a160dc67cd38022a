/*
 * Upgrade command codes counted from 0, outside the Notice4App block scheme.
 */
namespace RALLAREN.Core.Domain.Common
{
    public enum Notice4Upgrade
    {
        CheckUpgradeValid = 0,
        StartUpgrade = 1,
    }
}
