/*
 * Parses a paper XML file into sections keyed by name, each holding questions keyed by ID.
 * CreateInstance reads only the direct "section" children of the root. It skips any section whose
 * type is not listen, oral, music or write. Any missing required attribute, any unparsable credit,
 * or a duplicate key throws and aborts the whole load rather than skipping the entry.
 * ExamineeAudioReport consumes the result.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace RALLAREN.Core.Domain.Model
{
    public class PaperXmlInfo
    {
        public PaperXmlInfo()
        {
            this.Sections = new Dictionary<string, SectionInfo>();
        }

        public Dictionary<string, SectionInfo> Sections { get; set; }

        public static PaperXmlInfo CreateInstance(string file)
        {
            PaperXmlInfo paper = new PaperXmlInfo();

            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs or entities referenced by the file are not fetched
            // while loading.
            doc.XmlResolver = null;
            doc.Load(file);

            XmlElement root = doc.DocumentElement;
            foreach (XmlNode nd in root.SelectNodes("section"))
            {
                // The type is lowercased, so "Oral" and "ORAL" both match; a section without a
                // type attribute throws NullReferenceException.
                string type = nd.Attributes["type"].Value.ToLower();
                if (type != "listen" && type != "oral" && type != "music" && type != "write")
                    continue;

                SectionInfo info = new SectionInfo();
                info.Name = nd.Attributes["name"].Value;

                // utmpTitle wins over displayTitle; if both are absent, the else branch throws
                // NullReferenceException.
                if (nd.Attributes["utmpTitle"]!=null)
                {
                    info.Title =nd.Attributes["utmpTitle"].Value;
                }
                else
                {
                    info.Title =nd.Attributes["displayTitle"].Value;
                }

                switch (type)
                {
                    case "oral":
                        info.Type = SectionType.Oral;
                        break;
                    case "music":
                        info.Type = SectionType.Music;
                        break;
                    // Both "listen" and "write" land here, because the earlier filter lets only
                    // those two through besides oral and music.
                    default:
                        info.Type = SectionType.Listen;
                        break;
                }

                // The path is relative to the section, so only questions nested exactly as item,
                // then group, then question are picked up.
                foreach (XmlNode subnd in nd.SelectNodes("item/group/question"))
                {
                    QuestionInfo quest = new QuestionInfo();
                    quest.ID = subnd.Attributes["id"].Value;
                    // Convert.ToSingle parses with the current culture, so "2.5" can fail or
                    // misread where the comma is the decimal mark; a non-number throws
                    // FormatException.
                    quest.FullCredit = Convert.ToSingle(subnd.Attributes["fullcredit"].Value);

                    // Dictionary.Add throws ArgumentException when two questions in one section
                    // share an id.
                    info.Questions.Add(quest.ID, quest);
                }

                // Two sections with the same name also throw here, ending the load.
                paper.Sections.Add(info.Name, info);
            }

            return paper;
        }
    }

    public class SectionInfo
    {
        public SectionInfo()
        {
            this.Questions = new Dictionary<string, QuestionInfo>();
        }

        public SectionType Type { get; set; }

        public string Name { get; set; }

        public string Title { get; set; }

        public Dictionary<string, QuestionInfo> Questions { get; set; }
    }

    public class QuestionInfo
    {
        public string ID { get; set; }

        public float FullCredit { get; set; }

        /// <summary>
        /// Num is never set by the parser, so parsed questions keep 0.
        /// </summary>
        public int Num { get; set; }
    }


}
