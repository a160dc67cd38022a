/*
 * Identity-check codes; FaceRecognition here is 200002, distinct from
 * Notice4PictureEngine.FaceRecognition.
 */
namespace RALLAREN.Core.Domain.Common
{
    public enum Notice4IdentifyCheck
    {
        FaceRecognition = 200002,
        IdentifyCheck = 200003,
        CmpFaceFea = 200004,
        AddFingerTmp = 200005,
        IdentifyFingerTmp = 200006,
    }
}
