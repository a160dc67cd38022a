/*
 * Loads answer-sheet and causation XML files into dictionaries and lists, and defines plain
 * containers for per-section answer reports. Each loader clears XmlResolver so no external
 * resources are fetched, loads the file, and walks elements with XPath relative to the document
 * root. Attributes that are missing read as empty strings, and repeated question ids or section
 * names overwrite earlier entries.
 */
using System.Collections.Generic;
using System.Xml;

namespace RALLAREN.Core.Domain.Model
{
    /// <summary>
    /// 考生答卷XML（答卷包 .oef 中的 考生号.xml）：
    /// &lt;answer&gt;&lt;section name="" random=""&gt;&lt;question id="" answer="" soundFile="" returnCode=""/&gt;&lt;/section&gt;&lt;/answer&gt;
    /// </summary>
    public class AnswerXmlInfo
    {
        public AnswerXmlInfo()
        {
            this.OralAnswers = new Dictionary<string, OralAnswerInfo>();
        }

        /// <summary>
        /// 音频作答，按题目ID
        /// </summary>
        public Dictionary<string, OralAnswerInfo> OralAnswers { get; set; }

        public static AnswerXmlInfo CreateInstance(string file)
        {
            AnswerXmlInfo info = new AnswerXmlInfo();

            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not loaded.
            doc.XmlResolver = null;
            doc.Load(file);

            // Matches only question elements directly inside section elements directly under the
            // root.
            foreach (XmlElement nd in doc.DocumentElement.SelectNodes("section/question"))
            {
                // Only questions with a non-empty soundFile become oral answers; written answers
                // are skipped here.
                if (nd.GetAttribute("soundFile") != string.Empty)
                {
                    info.OralAnswers[nd.GetAttribute("id")] = new OralAnswerInfo
                    {
                        SoundFile = nd.GetAttribute("soundFile"),
                        ReturnCode = nd.GetAttribute("returnCode")
                    };
                }
            }

            return info;
        }

        /// <summary>
        /// 各题作答（音频题的作答为音频文件）
        /// </summary>
        public static Dictionary<string, QuestionAnswerDetail> GetAnswerDetail(XmlElement root)
        {
            var answers = new Dictionary<string, QuestionAnswerDetail>();
            foreach (XmlElement nd in root.SelectNodes("section/question"))
            {
                string answer = nd.GetAttribute("answer");
                // The answer attribute wins; when it is empty the soundFile name is used, and when
                // both are missing Answer is an empty string.
                answers[nd.GetAttribute("id")] = new QuestionAnswerDetail { Answer = answer != string.Empty ? answer : nd.GetAttribute("soundFile") };
            }
            return answers;
        }

        /// <summary>
        /// 各小节的随机信息
        /// </summary>
        public static Dictionary<string, string> GetRandomInfo(XmlElement root)
        {
            var randoms = new Dictionary<string, string>();
            // Selects sections that carry a random attribute, even an empty one; sections without
            // it are left out of the dictionary.
            foreach (XmlElement nd in root.SelectNodes("section[@random]"))
            {
                randoms[nd.GetAttribute("name")] = nd.GetAttribute("random");
            }
            return randoms;
        }
    }

    public class OralAnswerInfo
    {
        public string SoundFile { get; set; }

        public string ReturnCode { get; set; }
    }

    public class QuestionAnswerDetail
    {
        public string Answer { get; set; }
    }

    /// <summary>
    /// 答题报告
    /// </summary>
    public class ExamineeAnswerReport
    {
        public ExamineeAnswerReport()
        {
            this.Sections = new List<AnswerSection>();
        }

        public List<AnswerSection> Sections { get; set; }
    }

    public class AnswerSection
    {
        public AnswerSection()
        {
            this.Questions = new List<AnswerQuestion>();
        }

        public string Name { get; set; }

        public string Title { get; set; }

        public string RandomInfo { get; set; }

        public List<AnswerQuestion> Questions { get; set; }
    }

    public class AnswerQuestion
    {
        public string ID { get; set; }

        public int Index { get; set; }

        public bool Answered { get; set; }
    }

    /// <summary>
    /// 取消资格原因列表（Config/Causation.xml：&lt;causations&gt;&lt;causation code="" name=""/&gt;&lt;/causations&gt;）
    /// </summary>
    public class CausationXmlInfo
    {
        public CausationXmlInfo()
        {
            this.Causations = new List<CausationInfo>();
        }

        public List<CausationInfo> Causations { get; set; }

        public static CausationXmlInfo CreateInstance(string file)
        {
            CausationXmlInfo info = new CausationXmlInfo();

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(file);

            // Entries are appended in document order with no check for repeated codes.
            foreach (XmlElement nd in doc.DocumentElement.SelectNodes("causation"))
            {
                info.Causations.Add(new CausationInfo { Code = nd.GetAttribute("code"), Name = nd.GetAttribute("name") });
            }

            return info;
        }
    }

    public class CausationInfo
    {
        public string Code { get; set; }

        public string Name { get; set; }
    }
}
