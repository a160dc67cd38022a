/*
 * Base message codes that split the code space into blocks, one per functional area. Each per-area
 * command enum in this namespace numbers its members from its base plus one. Notice4Core starts at
 * 1 above Notice4Core = 0, and Notice4Phase starts at 80002 above 80001. Notice4Backup and
 * Notice4Upgrade count from 0 and have no base here.
 */
namespace RALLAREN.Core.Domain.Common
{
    public enum Notice4App
    {
        Notice4Core = 0,
        Notice4Command = 10001,
        Notice4Examinee = 30001,
        Notice4ExternalExe = 40001,
        Notice4FlowStatus = 50001,              
        Notice4Paper = 60001,
        Notice4Task = 70001,
        Notice4Phase = 80001,
        Notice4AllPlugin = 90001,
        Notice4Deploy = 100001,
        Notice4Restore = 110001,
        Notice4EvalEngine = 120001,
        Notice4TaskGenerator = 130001,
        Notice4ExamineeAudio = 140001,
        Notice4IndyFtp = 150001,
        Notice4IndyHttp = 160001,
        Notice4SectionSyn = 170001,
        Notice4PictureEngine = 180001,
        Notice4VoiceEngine = 190001,
        Notice4IdentifyCheck = 200001,
    }
}
