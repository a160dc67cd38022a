/*
 * Tests the ExamineeAudio plugin of a booted TestApp through its notify entry point, along with
 * the 7za, playlist, sound and paper/answer XML helpers it relies on. Dir writes name/content
 * pairs into a new folder under Root/Temp. Oef packs such a folder into an examinee's answer
 * package with the default password, which lets a notice find real data. The plugin's private
 * SndController is reached by reflection, so tests can read its playback state and call it
 * directly. Every test runs against one TestApp shared through the AudioApp class fixture, so
 * packages, extracted files and the controller's state stay in place from one test to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Domain.Model;
using RALLAREN.Core.Widgets.SndUtil;
using RALLAREN.Core.Widgets.ZipLibrary;
using RALLAREN.Tools.Seed;
using UTBase.Core;
using Xunit;

namespace RALLAREN.Tests
{
    /// <summary>
    /// Class fixture that boots one TestApp for all tests in ExamineeAudioTests and disposes it
    /// once they have run.
    /// </summary>
    public sealed class AudioApp : IDisposable
    {
        public readonly TestApp App = new TestApp();

        public void Dispose()
        {
            App.Dispose();
        }
    }

    public class ExamineeAudioTests : IClassFixture<AudioApp>
    {
        /// <summary>
        /// Section S1 holds only a choice answer and S2 a sound answer with a return code, so
        /// reports can be checked for which sections they keep.
        /// </summary>
        private const string Answer = "<answer><section name=\"S1\" random=\"R7\"><question id=\"Q101\" answer=\"B\"/></section>" +
            "<section name=\"S2\"><question id=\"Q102\" soundFile=\"Q102.wav\" returnCode=\"0\"/></section></answer>";
        private readonly TestApp _app;

        public ExamineeAudioTests(AudioApp app)
        {
            _app = app.App;
        }

        /// <summary>
        /// Each call builds a new helper that runs the executable named 7za at compression level 9.
        /// </summary>
        private static SevenZaHelper Zip()
        {
            return new SevenZaHelper("7za", SevenZaHelper.CompressLevel.Level9);
        }

        /// <summary>A directory holding the given files (name, content).</summary>
        private string Dir(params object[] files)
        {
            // A new GUID folder per call keeps calls from colliding, even several calls within one
            // test.
            string dir = Path.Combine(_app.Root, "Temp", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Arguments come as name/content pairs, so the index steps by 2; an odd count makes
            // files[i + 1] throw IndexOutOfRangeException.
            for (int i = 0; i < files.Length; i += 2)
            {
                // byte[] content is written as is; anything else is cast to string and UTF-8
                // encoded, so content of any other type throws InvalidCastException.
                var bytes = files[i + 1] as byte[] ?? System.Text.Encoding.UTF8.GetBytes((string)files[i + 1]);
                File.WriteAllBytes(Path.Combine(dir, (string)files[i]), bytes);
            }
            return dir;
        }

        /// <summary>Packs the examinee's answer package as the exam client does.</summary>
        private void Oef(string oef, string id, string xml)
        {
            // The package folder for a new examinee or batch may not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(oef));
            string outMsg;
            // The package holds <id>.xml and Q102.wav, the audio the playback tests ask for; if
            // packing fails, the test fails here.
            Assert.True(Zip().CompressFiles(Dir(id + ".xml", xml, "Q102.wav", SeedTool.Wav(2)), oef, ConstVars.DefaultPassword, out outMsg));
        }

        private NoticeResult Notify(Notice4ExamineeAudio key, object data)
        {
            return _app.Notify("ExamineeAudio", key, data);
        }

        private NoticeResult Play(string id, string audio)
        {
            return Notify(Notice4ExamineeAudio.StartPlayAudio, new StartPlayAudioParams { ExamineeID = id, AudioFile = audio });
        }

        /// <summary>
        /// Non-public instance members, used to reach the handle's Plugin property and the private
        /// fields read below.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>The plugin's own SndController (the engine's notify callback is one per process).</summary>
        private SndController Snd()
        {
            // Walks from the plugin handle to its hidden Plugin property, then to that plugin's
            // _sndUtil field; if a member is renamed, GetProperty or GetField returns null and the
            // chained call throws NullReferenceException.
            var handle = _app.Core.FindPlugin("ExamineeAudio");
            object plugin = handle.GetType().GetProperty("Plugin", Private).GetValue(handle);
            return (SndController)plugin.GetType().GetField("_sndUtil", Private).GetValue(plugin);
        }

        private PlayStatus Status()
        {
            // Reads the private _currentStatus, so a test can check the state a notice left
            // without attaching events.
            return (PlayStatus)typeof(SndController).GetField("_currentStatus", Private).GetValue(Snd());
        }

        [Fact]
        public void GetAudioReport_ListsTheOralAnswersOfThePackage()
        {
            // The package is written where GetOefFile(id, -1) points, and GetAudioReport must look
            // there to pass.
            Oef(_app.Vars.AppDirs.GetOefFile("20260101", -1), "20260101", Answer);
            var result = Notify(Notice4ExamineeAudio.GetAudioReport, "20260101");
            var report = (ExamineeAudioReport)result.ResultObj;
            Assert.True(result.Result, result.Message);
            Assert.Equal("20260101", report.ExamineeID);
            // S1 has no soundFile, so only S2 is reported; its title is not in the answer XML, so
            // it has to come from the paper.
            var section = Assert.Single(report.Sections);
            Assert.Equal(new[] { "S2", "口语表达" }, new[] { section.Name, section.Title });
            var q = Assert.Single(section.Questions);
            Assert.Equal(new[] { "Q102", "Q102.wav", "0" }, new[] { q.ID, q.FileName, q.ReturnCode });

            // No package is written for 20260103 in this class, so the call returns the failure
            // message instead of a report.
            Assert.Equal("获取语音报告失败!", Notify(Notice4ExamineeAudio.GetAudioReport, "20260103").Message);
        }

        [Fact]
        public void StartPlayAudio_PlaysTheExtractedAnswer()
        {
            Oef(_app.Vars.AppDirs.GetOefFile("20260102", -1), "20260102", Answer);
            // Play extracts the answer audio from the package and starts it.
            var result = Play("20260102", "Q102.wav");
            Assert.True(result.Result, result.Message);
            // The result is the audio length in milliseconds: a Wav(2) file gives 2000, as a
            // Wav(1) file gives 1000 in the SndController test.
            Assert.Equal(2000, result.ResultObj);
            Assert.Equal(PlayStatus.Playing, Status());
            string temp = _app.Vars.AppDirs.GetUerTemplatePath();
            // The extracted audio is found as a single .wov file in the template temp folder.
            Assert.Single(Directory.GetFiles(temp, "*.wov"));
            Assert.True(Play("20260102", "Q102.wav").Result);
            // Playing the same answer again must not leave a second .wov file.
            Assert.Single(Directory.GetFiles(temp, "*.wov"));
            // No file keeps the plain Q102.wav name in the temp folder.
            Assert.False(File.Exists(Path.Combine(temp, "Q102.wav")));

            // An audio name that the package lacks fails with the not-found message.
            result = Play("20260102", "Q999.wav");
            Assert.False(result.Result);
            Assert.Equal("该题音频不存在。", result.Message);
        }

        /// <summary>
        /// Shared setup for the control tests: it packs 20260102's answer and starts Q102.wav, so
        /// the controller starts from Playing.
        /// </summary>
        private void Playing()
        {
            Oef(_app.Vars.AppDirs.GetOefFile("20260102", -1), "20260102", Answer);
            Assert.True(Play("20260102", "Q102.wav").Result);
        }

        [Fact]
        public void StopPlayAudio_StopsThePlay()
        {
            Playing();
            Assert.True(Notify(Notice4ExamineeAudio.StopPlayAudio, null).Result);
            Assert.Equal(PlayStatus.Stop, Status());
        }

        [Fact]
        public void PausePlayAudio_PausesThePlay()
        {
            Playing();
            Assert.True(Notify(Notice4ExamineeAudio.PausePlayAudio, null).Result);
            Assert.Equal(PlayStatus.Pause, Status());
        }

        [Fact]
        public void ResumePlayAudio_ResumesThePausedPlay()
        {
            Playing();
            // The pause result is not checked here, because PausePlayAudio has its own test.
            Notify(Notice4ExamineeAudio.PausePlayAudio, null);
            Assert.True(Notify(Notice4ExamineeAudio.ResumePlayAudio, null).Result);
            Assert.Equal(PlayStatus.Playing, Status());
        }

        private NoticeResult AnswerReport(string id, int batch)
        {
            // The notice takes a string dictionary, so the batch number is sent as text.
            return Notify(Notice4ExamineeAudio.GetAnswerReport, new Dictionary<string, string> { { "ExamineeID", id }, { "BatchNum", batch.ToString() } });
        }

        [Fact]
        public void GetAnswerReport_MarksEveryQuestionOfThePaper()
        {
            // This package goes to the cache path for batch 2 rather than to GetOefFile, so
            // GetAnswerReport must read the cached answers.
            Oef(_app.Vars.AppDirs.GetCacheOefFile("20260201", 2), "20260201",
                "<answer><section name=\"S1\" random=\"R7\"><question id=\"Q101\" answer=\"B\"/></section><section name=\"S2\"><question id=\"Q102\"/></section></answer>");
            var result = AnswerReport("20260201", 2);
            Assert.True(result.Result, result.Message);
            var sections = ((ExamineeAnswerReport)result.ResultObj).Sections;
            // Q101 has an answer attribute and is marked True, Q102 has none and is marked False;
            // S2 shows an empty RandomInfo because its section has no random attribute.
            Assert.Equal(new[] { "S1:听力理解:R7:Q101=True", "S2:口语表达::Q102=False" },
                sections.Select(s => s.Name + ":" + s.Title + ":" + s.RandomInfo + ":" + string.Join(",", s.Questions.Select(q => q.ID + "=" + q.Answered))));

            // An examinee with no cached package gets the no-data message.
            Assert.Equal("暂无考生作答数据!", AnswerReport("20260202", 2).Message);
        }
   
        [Fact]
        public void SevenZaHelper_RunsSevenZa()
        {
            var zip = Zip();
            // src holds two files to pack, and work is an empty folder for every output of this
            // test.
            string src = Dir("a.txt", "alpha", "b.xml", "<b/>"), work = Dir(), pkg = Path.Combine(work, "x.7z");
            string msg, all = Path.Combine(work, "all"), one = Path.Combine(work, "one"), wrong = Path.Combine(work, "wrong");
            int rc;
            Assert.True(zip.CompressFiles(src, pkg, "pw", out msg));
            // Unpacking with the same password succeeds, with 7za exit code 0.
            Assert.True(zip.UnCompress(pkg, all, "pw", out rc, out msg));
            Assert.Equal(0, rc);
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(all, "a.txt")));
            // The overload taking an entry name extracts only that entry, so the folder one holds
            // b.xml alone.
            Assert.True(zip.UnCompress(pkg, one, "pw", "b.xml", out msg));
            Assert.Equal(new[] { "b.xml" }, Directory.GetFiles(one).Select(Path.GetFileName));
            Assert.True(zip.ExtractFile(pkg, one, "pw", "a.txt", out msg));
            Assert.True(File.Exists(Path.Combine(one, "a.txt")));

            // a wrong password extracts nothing: 7za's error code makes it a failure
            Assert.False(zip.UnCompress(pkg, wrong, "bad", out rc, out msg));
            Assert.NotEqual(0, rc);
            Assert.False(zip.ExtractFile(pkg, wrong, "bad", "a.txt", out msg));
            Assert.False(File.Exists(Path.Combine(wrong, "a.txt")));
            // A 7za path that does not exist makes ExtractFile return false rather than throw.
            Assert.False(new SevenZaHelper("/no/such/7za").ExtractFile(pkg, wrong, "pw", "a.txt", out msg));

            // extractions at once on one helper each get their own 7za output
            var pkgs = Enumerable.Range(0, 8).Select(i => Path.Combine(work, i + ".7z")).ToList();
            // Eight copies of one package under distinct paths, none of them a substring of
            // another.
            pkgs.ForEach(p => File.Copy(pkg, p));
            var msgs = pkgs.AsParallel().Select(p => { string m; zip.ExtractFile(p, Path.Combine(work, "par"), "pw", "a.txt", out m); return m; }).ToList();
            // The paths found in each message must be exactly the package it was paired with, so
            // one call's text never carries another's output.
            Assert.All(pkgs.Zip(msgs), pm => Assert.Equal(new[] { pm.First }, pkgs.Where(p => pm.Second.Contains(p))));

            // zip of the directory, append a file, delete an entry, test for entries
            string z = Path.Combine(work, "y.zip"), extra = Path.Combine(work, "c.txt"), unz = Path.Combine(work, "z");
            File.WriteAllText(extra, "gamma");
            // CompressDirectory packs src's a.txt and b.xml into y.zip.
            Assert.True(zip.CompressDirectory(src, z, "", out msg));
            Assert.True(zip.AppendFile(extra, z, "", out msg));
            Assert.True(zip.DeleteFile(z, "", "a.txt", out msg));
            // The return value is not checked; the file list below shows whether the append and
            // the delete took effect.
            zip.UnCompress(z, unz, "", out rc, out msg);
            // All subdirectories are searched, so the check holds whether or not entries were
            // stored under a folder name.
            Assert.Equal(new[] { "b.xml", "c.txt" }, Directory.GetFiles(unz, "*", SearchOption.AllDirectories).Select(Path.GetFileName).OrderBy(n => n));
            Assert.True(zip.IsInZip(z, "c.txt", out msg));
            // IsInZip is judged by 7za's message text: a present entry does not print "No files to
            // process", and a missing one does.
            Assert.DoesNotContain("No files to process", msg);
            zip.IsInZip(z, "a.txt", out msg);
            Assert.Contains("No files to process", msg);
        }

        [Fact]
        public void SndController_MovesThroughItsStates()
        {
            var list = new WPPlayList();
            WPMedia a = new WPMedia("a", null), b = new WPMedia("b", null), c = new WPMedia("c", 1);
            list.AppendItem(a);
            list.AppendItem(b);
            // After InsertItem(c, 0) the order is c, a, b; b is removed before any fetch and c
            // right after its fetch, and the next fetch still yields a.
            list.InsertItem(c, 0);
            Assert.True(list.RemoveItem(b));
            Assert.Same(c, list.GetNextItem());
            Assert.True(list.RemoveItem(c));
            Assert.Same(a, list.GetNextItem());
            // IsEnded turns true once the last remaining item has been returned, and further
            // fetches give null.
            Assert.True(list.IsEnded());
            Assert.Null(list.GetNextItem());
            // Refresh clears the ended state, while Clear leaves nothing to fetch.
            list.Refresh();
            Assert.False(list.IsEnded());
            list.Clear();
            Assert.Null(list.GetNextItem());

            var snd = Snd();
            // The shared controller may still be playing from an earlier test, so it is stopped
            // before the handlers are attached.
            snd.Stop();
            var events = new List<string>();
            snd.BeginPlayEvent = (s, e) => events.Add("play");
            snd.PauseEvent = (s, e) => events.Add("pause");
            snd.StopPlayEvent = (s, e) => events.Add("stop");
            // bad.wav holds plain text, not wave data.
            string dir = Dir("1.wav", SeedTool.Wav(1), "3.wav", SeedTool.Wav(3), "bad.wav", "not a wave");
            // The 1000 returned matches the 1-second first file, not the 4-second sum of both.
            Assert.Equal(1000, snd.StartPlay(new List<string> { Path.Combine(dir, "1.wav"), Path.Combine(dir, "3.wav") }));
            snd.Pause();
            snd.Pause();
            snd.ResumePlay();
            snd.Stop();
            snd.Stop();
            snd.ResumePlay();
            // The second Pause and the second Stop raise nothing, so events follow state changes;
            // a ResumePlay after Stop still raises play.
            Assert.Equal(new[] { "play", "pause", "play", "stop", "play" }, events);
            // A missing file gives 0, while a file that is not wave data throws.
            Assert.Equal(0, snd.StartPlay(new List<string> { Path.Combine(dir, "none.wav") }));
            Assert.Throws<Exception>(() => snd.StartPlay(new List<string> { Path.Combine(dir, "bad.wav") }));
            // Handlers are cleared because the controller outlives this test in the shared
            // fixture.
            snd.BeginPlayEvent = snd.PauseEvent = snd.StopPlayEvent = null;
        }

        [Fact]
        public void PaperAndAnswerXml_KeepTheAudioSectionsOnly()
        {
            const string q = "<item><group><question id=\"{0}\" fullcredit=\"{1}\"/></group></item>";
            string dir = Dir("p.xml", "<paper><section type=\"Listen\" name=\"L\" displayTitle=\"听\">" + string.Format(q, "Q1", "2.5") + "</section>" +
                "<section type=\"oral\" name=\"O\" displayTitle=\"说\" utmpTitle=\"口语\">" + string.Format(q, "Q2", "5") + string.Format(q, "Q3", "5") + "</section>" +
                "<section type=\"music\" name=\"M\" displayTitle=\"唱\">" + string.Format(q, "Q4", "1") + "</section>" +
                "<section type=\"oral\" name=\"O2\" displayTitle=\"读\">" + string.Format(q, "Q5", "1") + "</section>" +
                "<section type=\"write\" name=\"W\" displayTitle=\"写\">" + string.Format(q, "Q6", "1") + "</section><section type=\"info\" name=\"I\"/></paper>",
                "a.xml", "<answer><section name=\"L\"><question id=\"Q1\" soundFile=\"Q1.wav\"/></section>" +
                "<section name=\"O\" random=\"r1\"><question id=\"Q2\" soundFile=\"Q2.wav\" returnCode=\"3\"/><question id=\"Q3\" answer=\"x\"/></section>" +
                "<section name=\"M\"><question id=\"Q4\" soundFile=\"Q4.wav\" returnCode=\"0\"/></section><section name=\"O2\"><question id=\"Q5\" answer=\"y\"/></section></answer>");
            var paper = PaperXmlInfo.CreateInstance(Path.Combine(dir, "p.xml"));
            // Types are normalised: oral becomes Oral and music Music, and write is reported as
            // Listen; O's title is taken from utmpTitle over displayTitle, and the info section
            // with no questions is not listed.
            Assert.Equal("L:Listen:听 O:Oral:口语 M:Music:唱 O2:Oral:读 W:Listen:写",
                string.Join(" ", paper.Sections.Values.Select(s => s.Name + ":" + s.Type + ":" + s.Title)));
            // fullcredit is parsed as a float, so 2.5 keeps its fraction.
            Assert.Equal(2.5f, paper.Sections["L"].Questions["Q1"].FullCredit);

            var report = ExamineeAudioReport.CreateInstance(paper, AnswerXmlInfo.CreateInstance(Path.Combine(dir, "a.xml")));
            // Only Oral and Music answers with a soundFile are reported: L's Q1 sits in a Listen
            // section, while Q3 and O2's Q5 have only text answers.
            Assert.Equal("O:Q2=Q2.wav/3 M:Q4=Q4.wav/0", string.Join(" ", report.Sections.Select(s => s.Name + ":" +
                string.Join(",", s.Questions.Select(a => a.ID + "=" + a.FileName + "/" + a.ReturnCode)))));

            var root = new System.Xml.XmlDocument();
            root.Load(Path.Combine(dir, "a.xml"));
            var detail = AnswerXmlInfo.GetAnswerDetail(root.DocumentElement);
            // The detail gives the soundFile as the answer where there is one, and otherwise the
            // answer attribute.
            Assert.Equal(new[] { "Q2.wav", "x", "y" }, new[] { detail["Q2"].Answer, detail["Q3"].Answer, detail["Q5"].Answer });
            // Only sections that carry a random attribute are listed.
            Assert.Equal(new Dictionary<string, string> { { "O", "r1" } }, AnswerXmlInfo.GetRandomInfo(root.DocumentElement));
        }

        [Fact]
        public void SynchroTimeStruct_LastsTheLongerOfMinimumAndParts()
        {
            var sync = new SynchroTimeStruct { PromptTime = 3, ItemPromptTime = 4, ItemsTime = 20, ExTime = 2, MinDuration = 10 };
            // The parts add up to 3 + 4 + 20 + 2 = 29, which beats the minimum of 10.
            Assert.Equal(29, sync.SynchroTime);
            sync.MinDuration = 40;
            // With a minimum of 40 above the 29 of the parts, the minimum is used.
            Assert.Equal(40, sync.SynchroTime);
        }
    }
}
