/*
 * Command codes sent to every plugin, numbered above Notice4App.Notice4AllPlugin (90001).
 */
namespace RALLAREN.Core.Domain.Common
{
    public enum Notice4AllPlugin
    {
        MessageChannelOk = 90002,
        PhaseToEnd = 90003,
    }
}
