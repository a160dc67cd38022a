/*
 * Parameter and result types passed between plugins and exam machines: FTP and HTTP endpoints,
 * face and identity check input, login requests and replies, paper assignment, seat changes and
 * audio playback. None carries logic, and collection properties are null until assigned.
 */
using System;
using System.Collections.Generic;
using RALLAREN.Core.Domain.Model.ExamInfo;

namespace RALLAREN.Core.Domain.Model
{
    /// <summary>
    /// IndyFtpManagement fills all five fields for each server it starts, with Path set to the
    /// local root folder of that server.
    /// </summary>
    public class FtpInfo
    {
        public string IP { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Path { get; set; }
    }

    public class HttpInfo
    {
        public string IP { get; set; }
        public int Port { get; set; }
    }

    public class ClientVersionInfo
    {
        public FtpInfo ClientFtpInfo { get; set; }
        public string Version { get; set; }
    }

    public class SetEcpIdParams
    {
        public string EcpKey { get; set; }
        public string EcpId { get; set; }
    }

    public class NetCommandParams
    {
        public string Channel { get; set; }
        public string Name { get; set; }
        public string Data { get; set; }
    }

    #region 身份检测
    public class Feature
    {
        public string ID { get; set; }
        public float[] Data { get; set; }
    }

    public class Ivector
    {
        public string ID { get; set; }
    }

    public class FaceCheckParams
    {
        public string ExamineeID { get; set; }
        public List<Feature> FeatureArr { get; set; }
    }

    public class IdentityCheckParams
    {
        public string ExamineeID { get; set; }
        public List<Feature> FeatureArr { get; set; }
        public List<Ivector> IVector { get; set; }
    }

    /// <summary>
    /// Holds raw pointers and has no Dispose or finalizer, so the memory behind them is not
    /// released through this type.
    /// </summary>
    public class CmpFaceFeaParams
    {
        public IntPtr LoginFaceFea { get; set; }
        public IntPtr MatchFaceFea { get; set; }
    }

    public class IdentityCheckLineCfg
    {
        public float PassLine { get; set; }
    }
    #endregion

    #region 考生登录
    public class LoginRequestParams
    {
        public LoginVerify LoginType { get; set; }
        public string ExamineeID { get; set; }
        /// <summary>
        /// EcpID is an int in the login and assignment types but a string in LoginedSetInfo and
        /// SetEcpIdParams.
        /// </summary>
        public int EcpID { get; set; }
        public string EcpKey { get; set; }
        public string FingerFea { get; set; }
        public float[] FaceFea { get; set; }
    }

    public class LoginParams
    {
        public string ExamineeID { get; set; }
        public int EcpID { get; set; }
        public string EcpKey { get; set; }
    }

    public class AssignPaperParams
    {
        public string ExamineeID { get; set; }
        /// <summary>
        /// PaperManagement uses this number to pick a paper by position when no valid PaperCode is
        /// given.
        /// </summary>
        public int EcpID { get; set; }
        /// <summary>
        /// Honoured only when a paper with this code exists in the current batch's group; otherwise
        /// the number-based choice applies.
        /// </summary>
        public string PaperCode { get; set; }
    }

    public class PhotoConfigInfo
    {
        public string VenueCode { get; set; }
        public string ExamRoomId { get; set; }
        /// <summary>
        /// Batch number as a string here, unlike the int BatchNum elsewhere.
        /// </summary>
        public string BatchNum { get; set; }
    }

    public class ExamineeDetail
    {
        public ExamineeInfo ExamineeInfo { get; set; }
        public FtpInfo PhotoFtpInfo { get; set; }
        public PhotoConfigInfo PhotoConfigInfo { get; set; }
    }

    public class LoginResponseDetail
    {
        public string PaperCode { get; set; }
        public TaskInfo TaskInfo { get; set; }
        public string BatchCode { get; set; }
        public int ExamBatchNum { get; set; }
        public FtpInfo PaperFtpInfo { get; set; }
        public FtpInfo AnswerFtpInfo { get; set; }
        public FtpInfo LogFtpInfo { get; set; }
        public FtpInfo TempAnswerFtpInfo { get; set; }
        public FtpInfo FacePhotoFtpInfo { get; set; }
        public bool ResumeExam { get; set; }
        public string AnswerZip { get; set; }
        public string AnswerPassWord { get; set; }
    }

    public class ClientRestoreInfo
    {
        public FtpInfo Ftp { get; set; }
        public ExamineeInfo Examinee { get; set; }
    }

    public class SeatChangeInfo
    {
        public string ExamineeId { get; set; }
        public int BatchNum { get; set; }
        public string NewSeatCode { get; set; }
    }
    #endregion

    public class StartPlayAudioParams
    {
        public string ExamineeID { get; set; }
        public string AudioFile { get; set; }
    }
}
