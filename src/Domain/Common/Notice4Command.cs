/*
 * Command-channel codes, numbered just above Notice4App.Notice4Command (10001).
 */
namespace RALLAREN.Core.Domain.Common
{
    public enum Notice4Command
    {
        SetConfig = 10002,
        SendCommand = 10003,
    }
}
