/*
 * Marks a start as normal or as a restore, with values 0 and 1.
 */
namespace RALLAREN.Core.Domain.Common
{
    public enum StartMode
    {
        Normal=0,
        Restore=1,
    }
}
