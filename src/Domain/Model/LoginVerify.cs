/*
 * Login verification modes: default, examinee id, face, fingerprint.
 */
namespace RALLAREN.Core.Domain.Model
{
    public enum LoginVerify
    {
        Default = 0,
        ExamineeId = 1,
        FaceFea=2,
        FingerFea=3,
    }
}
