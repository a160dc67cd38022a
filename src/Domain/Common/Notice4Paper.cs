/*
 * Paper command codes that run unbroken from 60002 to 60014 inside the Notice4App.Notice4Paper
 * block. The group and paper-list queries sit alongside the assign and generate commands.
 */
namespace RALLAREN.Core.Domain.Common
{
    public enum Notice4Paper
    {
        Reset = 60002,
        ValidPaperPwd = 60003,
        SetCurrentPaperGroup = 60004,
        GetCurrentPaperGroup = 60005,
        GetPaperGroupList = 60006,
        AssignPaper = 60007,
        GeneratePaper = 60008,
        GetResourceConfiguration = 60009,
        GetSectionSynTimeList = 60010,
        GetAllPaperInfoList = 60011,
        GetGroupPaperInfoList = 60012,
        GetCurPaperInfo = 60013,
        ResetPaperList = 60014,
    }
}
