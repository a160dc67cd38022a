/*
 * Answers examinee audio and report notices from the plugin host: the notice key picks a handler,
 * and each handler catches its own exceptions and reports the outcome through the shared
 * AppNoticeResult. Playback and both reports read an examinee's OEF archive, extracting a single
 * entry into the user template directory with the 7-Zip helper before using it. Playback renames
 * the extracted audio to a random .wov file and starts SndController on it; stop, pause and resume
 * then act on that same controller. OnInitConfigObject must run before any notice, because every
 * handler relies on the fields it sets.
 */
using System;
using System.Collections.Generic;

using UTBase;
using UTBase.Plugins;
using UTBase.Core;

using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Domain.Contracts;
using RALLAREN.Core.Domain.Model;
using RALLAREN.Core.Domain.Model.Task;
using RALLAREN.Core.Widgets.ZipLibrary;
using RALLAREN.Core.Widgets.SndUtil;
using System.IO;
using System.Xml;

namespace RALLAREN.Core.Plugins.ExamineeAudio
{
    public class ExamineeAudioManagent : ServicePluginBase
    {
        SndController _sndUtil;
        AudioHelper _audioHelper;
        IGlobalVars _globalVars;
        SevenZaHelper _zipFile;
        ITaskBiz _taskBiz;

        protected override void OnInitConfigObject(AppConfigObject cfgObj)
        {
            // The cast uses as, so a config object that is not IGlobalVars leaves this null and
            // the next line throws a NullReferenceException.
            _globalVars = cfgObj as IGlobalVars;
            _sndUtil = new SndController();
            _audioHelper = new AudioHelper();
            // The 7-Zip helper is built with the executable path from the app directories and the
            // highest compression level, but this class only uses it to extract single entries.
            _zipFile = new SevenZaHelper(_globalVars.AppDirs.SevenZaPath, SevenZaHelper.CompressLevel.Level9);
            
            // The task utility is looked up by the name "TaskDAO"; the as cast yields null if that
            // utility does not implement ITaskBiz.
            _taskBiz = Core.FindUtility("TaskDAO") as ITaskBiz;
        }

        protected override void OnProcessAppNotice(PluginHandle sender, AppNoticeContent content, ref AppNoticeResult result)
        {
            // Keys are compared as ints against Notice4ExamineeAudio values; any other key falls
            // through to the base plugin.
            switch (content.Key)
            {
                case (int)Notice4ExamineeAudio.GetAudioReport:
                    // Data is expected to hold the examinee ID; this ToString call runs outside
                    // the handler's try, so null Data throws here.
                    GetAudioReport(content.Data.ToString(), ref result);
                    break;
                case (int)Notice4ExamineeAudio.StartPlayAudio:
                    StartPlayAudio(content.Data as StartPlayAudioParams, ref result);
                    break;
                case (int)Notice4ExamineeAudio.StopPlayAudio:
                    StopPlayAudio(ref result);
                    break;
                case (int)Notice4ExamineeAudio.PausePlayAudio:
                    PausePlayAudio(ref result);
                    break;
                case (int)Notice4ExamineeAudio.ResumePlayAudio:
                    ResumePlayAudio(ref result);
                    break;

                case (int)Notice4ExamineeAudio.GetAnswerReport:
                    // Data must be a string dictionary with "ExamineeID" and "BatchNum"; a missing
                    // key or a non-numeric batch (Convert.ToInt32("3") gives 3, "x" throws) fails
                    // before the handler's own catch.
                    Dictionary<string, string> parameters = content.Data as Dictionary<string, string>;
                    GetAnswerReport(parameters["ExamineeID"], Convert.ToInt32(parameters["BatchNum"]), ref result);
                    break;

                default:
                    base.OnProcessAppNotice(sender, content, ref result);
                    break;
            }
        }

        /// <summary>
        /// Best-effort delete: a missing path is skipped and any exception is swallowed, so cleanup
        /// never fails a caller; File.Exists returns false for an empty path, so the first call
        /// with no previous file does nothing.
        /// </summary>
        internal void FileDelete(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The path of the .wov file most recently handed to the player; it stays empty until the
        /// first successful start.
        /// </summary>
        string _lastAudioFile = string.Empty;

        internal void StartPlayAudio(StartPlayAudioParams args, ref AppNoticeResult result)
        {
            try
            {
                Core.Log(LoggerType.Debug, "{0} 开始播放语音 {1}!", args.ExamineeID, args.AudioFile);

                // A return of 0 is treated as no usable audio device and reported as a plain
                // failure without throwing.
                if (_audioHelper.checkAudioDriverExist() == 0)
                {
                    result.ResetResult(false, "当前电脑缺少音频设备或设备已损坏，无法正常播放。");
                    return;
                }

                // This uses -1 as the batch argument, whereas GetAnswerReport passes an explicit
                // batch number.
                string oefFile = _globalVars.AppDirs.GetOefFile(args.ExamineeID, -1);
                string templatePath = _globalVars.AppDirs.GetUerTemplatePath();

                string extractFile = string.Empty;
                string oefPassword = string.Empty;
                _taskBiz.GetTaskConfig();
                oefPassword = ConstVars.DefaultPassword;

                // Only the entry named args.AudioFile is extracted; a false return becomes an
                // exception, so it ends in the generic playback failure below.
                if (!_zipFile.ExtractFile(oefFile, templatePath, oefPassword, args.AudioFile, out extractFile))
                {
                    throw new Exception("提取考生语音失败!");
                }

                // Existence is checked at template path plus entry name, so a missing entry gets
                // its own "audio not found" message instead of the generic failure.
                string sourceFile = Path.Combine(templatePath, args.AudioFile);
                if (!File.Exists(sourceFile))
                {
                    Core.Log(LoggerType.Error, "[{0}] 播放的语音不存在!", args.ExamineeID);
                    result.ResetResult(false, "该题音频不存在。");
                    return;
                }

                // A fresh GUID name keeps File.Move from hitting an existing target, and it frees
                // the extracted name so the same entry can be extracted again while this copy
                // plays.
                string playFile = Path.Combine(templatePath, Guid.NewGuid().ToString() + ".wov");

                File.Move(sourceFile, playFile);

                // The handle returned by the player becomes the result data for the caller.
                int playhandle = _sndUtil.StartPlay(new List<string>() { playFile });

                // The previous file is removed only after the new one has started, so the file now
                // playing is never the one deleted; if the delete fails, the old file simply
                // stays.
                FileDelete(_lastAudioFile);

                _lastAudioFile = playFile;

                result.ResetResult(true, "", playhandle);
            }
            catch (Exception ex)
            {
                Core.Log(LoggerType.Error, "[{0}] 播放语音失败!{1}\r\n{2}", args.ExamineeID, ex.Message, ex.StackTrace);
                result.ResetResult(false, "播放语音失败!");
            }
        }

        /// <summary>
        /// Stops whatever the shared controller is playing without checking for an active playback;
        /// any exception is turned into a failure result.
        /// </summary>
        internal void StopPlayAudio(ref AppNoticeResult result)
        {
            try
            {
                Core.Log(LoggerType.Debug, "停止播放语音!");

                _sndUtil.Stop();

                result.ResetResult(true);
            }
            catch (Exception ex)
            {
                Core.Log(LoggerType.Error, "停止播放语音!{0}\r\n{1}", ex.Message, ex.StackTrace);
                result.ResetResult(false, "停止播放语音失败!");
            }
        }

        /// <summary>
        /// Pauses the shared controller; like stop, it does not check state first and reports
        /// exceptions as failure.
        /// </summary>
        internal void PausePlayAudio(ref AppNoticeResult result)
        {
            try
            {
                Core.Log(LoggerType.Debug, "暂停播放语音!");

                _sndUtil.Pause();

                result.ResetResult(true);
            }
            catch (Exception ex)
            {
                Core.Log(LoggerType.Error, "暂停播放语音!{0}\r\n{1}", ex.Message, ex.StackTrace);
                result.ResetResult(false, "暂停播放语音失败!");
            }
        }

        /// <summary>
        /// Resumes the shared controller; an exception is logged and reported as a failure result.
        /// </summary>
        internal void ResumePlayAudio(ref AppNoticeResult result)
        {
            try
            {
                Core.Log(LoggerType.Debug, "继续播放语音!");

                _sndUtil.ResumePlay();

                result.ResetResult(true);
            }
            catch (Exception ex)
            {
                Core.Log(LoggerType.Error, "继续播放语音失败!{0}\r\n{1}", ex.Message, ex.StackTrace);
                result.ResetResult(false, "继续播放语音失败!");
            }
        }

        internal void GetAudioReport(string examineeID, ref AppNoticeResult result)
        {
            try
            {
                Core.Log(LoggerType.Debug, "{0} 获取语音报告!", examineeID);

                // Unlike GetAnswerReport, the batch here is always the current batch from the app
                // directories.
                int batchNum = _globalVars.AppDirs.GetCurBatchNum();
                ExamineeInfo examineeInfo = _taskBiz.FindExamineeForLogin(batchNum, examineeID);

                string oefPassword = string.Empty;
                //获取Xml压缩包解压密码
                _taskBiz.GetTaskConfig();
                oefPassword = ConstVars.DefaultPassword;

                string oefFile = _globalVars.AppDirs.GetOefFile(examineeInfo.ExamineeId, -1);
                string templatePath = _globalVars.AppDirs.GetUerTemplatePath();
                string destFile = string.Empty;
                // The answer XML entry is named after the examinee ID, so examinee "A001" extracts
                // "A001.xml" into the template directory.
                string entryName = examineeInfo.ExamineeId + ".xml";
                if (!_zipFile.ExtractFile(oefFile, templatePath, oefPassword, entryName, out destFile))
                {
                    throw new Exception("提取考生答卷XML失败!");
                }

                // entryName is reused as the full path of the extracted file from here on.
                entryName = Path.Combine(templatePath, entryName);
                AnswerXmlInfo answerXmlInfo = AnswerXmlInfo.CreateInstance(entryName);

                string paperSchemaXmlFile = _globalVars.AppDirs.GetPaperSchemaFile(string.Empty);
                // The extracted answer XML is deleted right after it is parsed, before the paper
                // schema is read.
                File.Delete(entryName);
                PaperXmlInfo paperInfo = PaperXmlInfo.CreateInstance(paperSchemaXmlFile);

                // The report combines the paper schema with the examinee's parsed answers, and the
                // examinee ID is set on it afterwards.
                ExamineeAudioReport audioReport = ExamineeAudioReport.CreateInstance(paperInfo, answerXmlInfo);
                audioReport.ExamineeID = examineeInfo.ExamineeId;

                result.ResetResult(true, "", audioReport);
            }
            catch (Exception ex)
            {
                Core.Log(LoggerType.Error, "[{0}] 获取语音报告失败!{1}\r\n{2}", examineeID, ex.Message, ex.StackTrace);
                result.ResetResult(false, "获取语音报告失败!");
            }
        }

        internal void GetAnswerReport(string examineeID, int batchNum, ref AppNoticeResult result)
        {
            try
            {
                Core.Log(LoggerType.Debug, "{0} 获取答题报告!", examineeID);

                string oefFile = string.Empty;
                ExamineeInfo examineeInfo = _taskBiz.FindExamineeForLogin(batchNum, examineeID);

                // The batch-specific OEF file is preferred; when it is absent, the cached copy for
                // the same examinee and batch is used instead.
                if (File.Exists(_globalVars.AppDirs.GetOefFile(examineeInfo.ExamineeId, batchNum)))
                {
                    oefFile = _globalVars.AppDirs.GetOefFile(examineeInfo.ExamineeId, batchNum);
                }
                else
                {
                    oefFile = _globalVars.AppDirs.GetCacheOefFile(examineeInfo.ExamineeId, batchNum);
                }
                string templatePath = _globalVars.AppDirs.GetUerTemplatePath();
                string destFile = string.Empty;
                string entryName = examineeInfo.ExamineeId + ".xml";

                string oefPassword = string.Empty;
                //获取Xml压缩包解压密码
                oefPassword = ConstVars.DefaultPassword;
                // A missing archive or a failed extraction is reported as "no answer data yet" and
                // is not logged as an error.
                if (!File.Exists(oefFile) || !_zipFile.ExtractFile(oefFile, templatePath, oefPassword, entryName, out destFile))
                {
                    result.ResetResult(false, "暂无考生作答数据!");
                    return;
                }

                Dictionary<string, QuestionAnswerDetail> answer = null;
                Dictionary<string, string> answerRandomInfo = null;

                // The inner finally deletes the extracted XML whether parsing succeeds or not;
                // exceptions then reach the outer catch.
                try
                {
                    entryName = Path.Combine(templatePath, entryName);

                    XmlDocument doc = new XmlDocument();
                    doc.Load(entryName);
                    XmlElement myroot = doc.DocumentElement;
                    answer = AnswerXmlInfo.GetAnswerDetail(myroot);
                    answerRandomInfo = AnswerXmlInfo.GetRandomInfo(myroot);

                    AnswerXmlInfo.CreateInstance(entryName);

                    string paperSchemaXmlFile = _globalVars.AppDirs.GetPaperSchemaFile(string.Empty);
                    PaperXmlInfo paperInfo = PaperXmlInfo.CreateInstance(paperSchemaXmlFile);

                    ExamineeAnswerReport report = new ExamineeAnswerReport();

                    // The report follows the paper schema, one AnswerSection per section and one
                    // AnswerQuestion per question, so questions with no answer entry still appear,
                    // marked unanswered.
                    foreach (SectionInfo section in paperInfo.Sections.Values)
                    {
                        AnswerSection answerSection = new AnswerSection();
                        answerSection.Name = section.Name;
                        answerSection.Title = section.Title;

                        foreach (QuestionInfo question in section.Questions.Values)
                        {
                            AnswerQuestion answerQuestion = new AnswerQuestion();
                            answerQuestion.ID = question.ID;
                            answerQuestion.Index = question.Num;

                            // A question counts as answered only if it has an entry whose Answer
                            // is not the empty string; an entry holding "" counts as unanswered.
                            if (answer.ContainsKey(question.ID) && answer[question.ID].Answer != string.Empty)
                            {
                                answerQuestion.Answered = true;
                            }
                            else
                            {
                                answerQuestion.Answered = false;
                            }

                            answerSection.Questions.Add(answerQuestion);
                        }

                        // RandomInfo is copied only when the answer XML has an entry for this
                        // section name; otherwise it keeps its default.
                        if (answerRandomInfo.ContainsKey(section.Name))
                        {
                            answerSection.RandomInfo = answerRandomInfo[section.Name];
                        }

                        report.Sections.Add(answerSection);
                    }

                    result.ResetResult(true, "", report);
                }
                finally
                {
                    // File.Delete does not throw for a missing path, but any other delete error
                    // goes to the outer catch and replaces the success result set above with a
                    // failure.
                    File.Delete(entryName);
                }
            }
            catch (Exception ex)
            {
                Core.Log(LoggerType.Error, "[{0}] 获取答题报告失败!{1}\r\n{2}", examineeID, ex.Message, ex.StackTrace);
                result.ResetResult(false, "获取答题报告失败!");
            }
        }
    }
}
