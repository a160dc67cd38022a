/*
 * Exam-phase command codes that run unbroken from 80002 to 80019. GetVerifyPassword,
 * VerifyDonglePsw and GetDongleTime also appear in Notice4EvalEngine with other numbers (120012,
 * 120010, 120011), so the numeric code alone tells the two apart.
 */
namespace RALLAREN.Core.Domain.Common
{
    public enum Notice4Phase
    {
        Reset = 80002,
        PrepareExam = 80003,
        BeginExam = 80004,
        EndExam = 80005,
        ExportData = 80006,
        GetPhase = 80007,
        GetVerifyPassword = 80008,
        CheckDongleExist = 80009,
        CheckDongleValid = 80010,
        VerifyDonglePsw = 80011,
        GetDongleTime = 80012,
        GetVerifyPattern = 80013,
        GetSynTimeList = 80014,
        GetCurrentPassword = 80015,
        SystemEnviromentCheck = 80016,
        SetBeginExamTime = 80017,
        GetBeginExamTime = 80018,
        CheckMonitorMachineInfo = 80019,
    }
}
