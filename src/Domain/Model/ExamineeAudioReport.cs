/*
 * Builds an audio report for one examinee from a parsed paper and its answers. CreateInstance
 * walks the paper's sections and keeps only Oral and Music ones. PaperXmlInfo maps "write" and
 * "listen" sections to Listen, so those never appear in the report. Each question survives only if
 * the answer set holds an oral answer under the same ID, and the answer's sound file and return
 * code are copied into an AudioQuestion. Constructors create empty lists, so Sections and
 * Questions start non-null.
 */
using System;
using System.Collections.Generic;
using RALLAREN.Core.Domain.Model;

namespace RALLAREN.Core.Domain.Model
{
    public class ExamineeAudioReport
    {
        public string ExamineeID { get; set; }

        public List<AudioSection> Sections { get; set; }

        public ExamineeAudioReport()
        {
            this.Sections = new List<AudioSection>();
        }

        /// <summary>
        /// Passing a null paperInfo or answerInfo throws NullReferenceException on first use.
        /// Example: an oral section holding q1, q2 and q3, with OralAnswers keyed by q1 and q3,
        /// yields one AudioSection with two questions in the order the section enumerates them.
        /// </summary>
        public static ExamineeAudioReport CreateInstance(PaperXmlInfo paperInfo, AnswerXmlInfo answerInfo)
        {
            ExamineeAudioReport report = new ExamineeAudioReport();

            foreach (SectionInfo sectionInfo in paperInfo.Sections.Values)
            {
                if (sectionInfo.Type == SectionType.Oral
                    || sectionInfo.Type == SectionType.Music)
                {
                    AudioSection sec = new AudioSection();
                    sec.Name = sectionInfo.Name;
                    sec.Title = sectionInfo.Title;

                    foreach (QuestionInfo questionInfo in sectionInfo.Questions.Values)
                    {
                        // The lookup is by question ID only, so an answer keyed under an ID that
                        // the paper lacks is ignored.
                        if (answerInfo.OralAnswers.ContainsKey(questionInfo.ID))
                        {
                            AudioQuestion audioQue = new AudioQuestion();

                            audioQue.ID = questionInfo.ID;
                            // The answer entry is indexed twice; both reads hit the same key
                            // already checked by ContainsKey.
                            audioQue.FileName = answerInfo.OralAnswers[questionInfo.ID].SoundFile;
                            audioQue.ReturnCode = answerInfo.OralAnswers[questionInfo.ID].ReturnCode;

                            sec.Questions.Add(audioQue);
                        }
                    }

                    // 混合答案模式下，有些题目会是作答题而不是音频题
                    // 因此只有音频题数量大于零时才加入到音频报告项中
                    if (sec.Questions.Count > 0)
                    {
                        report.Sections.Add(sec);
                    }
                }
            }

            return report;
        }
    }

    public class AudioSection
    {
        public AudioSection()
        {
            this.Questions = new List<AudioQuestion>();
        }

        public string Name { get; set; }

        public string Title { get; set; }

        public List<AudioQuestion> Questions { get; set; }
    }

    public class AudioQuestion
    {
        public string ID { get; set; }

        public string FileName { get; set; }

        public string ReturnCode { get; set; }
    }
}
