/*
 * HTTP command code, numbered just above Notice4App.Notice4IndyHttp (160001).
 */
namespace RALLAREN.Core.Domain.Common
{
    public enum Notice4IndyHttp
    {
        GetDeployHttp = 160002,
    }
}
