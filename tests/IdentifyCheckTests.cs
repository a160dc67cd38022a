/*
 * Tests for the IdentifyCheck plugin, driven through notices on a shared seeded app. Face features
 * come from the native face engine: one from the seeded registration photo, one from a 256-byte
 * non-photo file, and two synthetic ones derived from both. Each test writes the pass-line rows in
 * the task DB's Configuration table before calling FaceRecognition, IdentifyCheck, CmpFaceFea or
 * the finger-template notices. Then it checks the returned result objects and the Examinees row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using RALLAREN.Core.Domain.Common;
using RALLAREN.Core.Domain.Model;
using RALLAREN.Core.Widgets.IflyFaceEngine;
using RALLAREN.Tools.Seed;
using UTBase.Core;
using Xunit;

namespace RALLAREN.Tests
{
    /// <summary>
    /// Class fixture so every test in IdentifyCheckTests shares one seeded and started app.
    /// Configuration and Examinees changes therefore carry over between tests, so each test sets
    /// the rows it depends on.
    /// </summary>
    public sealed class IdentifyCheckApp : IDisposable
    {
        public readonly TestApp App = new TestApp();
        public void Dispose() { App.Dispose(); }
    }

    public class IdentifyCheckTests : IClassFixture<IdentifyCheckApp>
    {
        private const string Examinee = "20260101";
        private readonly TestApp app;
        private readonly float[] photoFea;
        private readonly float[] otherFea;

        /// <summary>
        /// Runs once per test. The features are recomputed each time, but the app is reused.
        /// </summary>
        public IdentifyCheckTests(IdentifyCheckApp fixture)
        {
            app = fixture.App;
            photoFea = Fea(Photo(Examinee));
            // The file holds the bytes 0 to 255 and is not a photo. Its feature is the "different
            // face" used throughout, and the tests assert it scores below 0.7 against the photo.
            string other = Path.Combine(app.Root, "Temp", "other.bin");
            Directory.CreateDirectory(Path.GetDirectoryName(other));
            var bytes = new byte[256];
            for (int i = 0; i < bytes.Length; i++) bytes[i] = (byte)i;
            File.WriteAllBytes(other, bytes);
            otherFea = Fea(other);
        }

        private string Photo(string id)
        {
            return Path.Combine(app.Root, "exam_data", SeedTool.ManagerCenterId, SeedTool.TaskId, "Photos", "Baoming", id + ".jpg");
        }

        /// <summary>The feature the face engine computes from a file, as a login client sends it.</summary>
        private static float[] Fea(string file)
        {
            IntPtr p = IntPtr.Zero;
            int size = 0;
            // The engine returns a pointer and a byte count. Dividing by 4 gives the number of
            // floats, so 512 bytes become 128 values.
            Assert.Equal(ErrorCode.MOK, IflyFaceEngineImport.IIFRVGetFea(IntPtr.Zero, IntPtr.Zero, file, ref p, ref size));
            var fea = new float[size / 4];
            Marshal.Copy(p, fea, 0, fea.Length);
            return fea;
        }

        /// <summary>The photo feature turned by about 42 degrees one way or the other (cosine to it 0.74).</summary>
        private float[] Tilt(int sign)
        {
            // Requires otherFea not to be parallel to photoFea, otherwise uu is 0 and the scale
            // divides by zero.
            double dot = 0, pp = 0, uu = 0;
            for (int i = 0; i < photoFea.Length; i++) { dot += photoFea[i] * otherFea[i]; pp += photoFea[i] * photoFea[i]; }
            var u = new double[photoFea.Length];
            // u is otherFea minus its projection on photoFea, which leaves the part orthogonal to
            // the photo feature.
            for (int i = 0; i < u.Length; i++) { u[i] = otherFea[i] - dot / pp * photoFea[i]; uu += u[i] * u[i]; }
            var t = new float[u.Length];
            // u is rescaled to 0.9 times the photo's length. The result has cosine 1/sqrt(1+0.81)
            // ≈ 0.743 to the photo. Tilt(1) and Tilt(-1) have cosine (1-0.81)/(1+0.81) ≈ 0.105 to
            // each other.
            for (int i = 0; i < t.Length; i++) t[i] = (float)(photoFea[i] + sign * 0.9 * Math.Sqrt(pp / uu) * u[i]);
            return t;
        }

        private static List<Feature> Feas(params float[][] data)
        {
            var list = new List<Feature>();
            for (int i = 0; i < data.Length; i++) list.Add(new Feature { ID = "F" + i, Data = data[i] });
            return list;
        }

        private void SetLine(string key, string json)
        {
            // Delete before insert keeps at most one row per key. Passing null leaves the key
            // absent, so the plugin falls back to whatever it does without that line.
            app.TaskSql("delete from Configuration where Key=?", key);
            if (json != null) app.TaskSql("insert into Configuration(Key,Value) values(?,?)", key, json);
        }

        private NoticeResult Face(string id, params float[][] data)
        {
            return app.Notify("IdentifyCheck", Notice4IdentifyCheck.FaceRecognition, new FaceCheckParams { ExamineeID = id, FeatureArr = Feas(data) });
        }

        private int FaceResult(params float[][] data)
        {
            var nr = Face(Examinee, data);
            Assert.True(nr.Result, nr.Message);
            return ((Dictionary<string, int>)nr.ResultObj)["PhotoCheckResult"];
        }

        private NoticeResult Identity(params float[][] data)
        {
            return app.Notify("IdentifyCheck", Notice4IdentifyCheck.IdentifyCheck,
                new IdentityCheckParams { ExamineeID = Examinee, FeatureArr = Feas(data), IVector = new List<Ivector>() });
        }

        private float Cmp(float[] a, float[] b)
        {
            // The notice takes raw pointers, so the arrays are copied into unmanaged memory. The
            // memory is freed only after Notify returns.
            IntPtr pa = Marshal.AllocHGlobal(4 * a.Length), pb = Marshal.AllocHGlobal(4 * b.Length);
            try
            {
                Marshal.Copy(a, 0, pa, a.Length);
                Marshal.Copy(b, 0, pb, b.Length);
                var nr = app.Notify("IdentifyCheck", Notice4IdentifyCheck.CmpFaceFea, new CmpFaceFeaParams { LoginFaceFea = pa, MatchFaceFea = pb });
                Assert.True(nr.Result, nr.Message);
                return (float)nr.ResultObj;
            }
            finally
            {
                Marshal.FreeHGlobal(pa);
                Marshal.FreeHGlobal(pb);
            }
        }

        [Fact]
        public void FaceRecognition_PassesLoginFeaturesOfTheRegistrationPhoto()
        {
            SetLine("IdentityCheckLine2", null);
            // Runs with IdentityCheckLine2 absent, so two copies of the photo's own feature must
            // pass.
            Assert.Equal(1, FaceResult(photoFea, photoFea));
        }

        [Fact]
        public void FaceRecognition_EveryFeatureMustReachThePassLine()
        {
            float score = Cmp(photoFea, otherFea);
            Assert.True(score < 0.7f, "other file scores " + score);
            SetLine("IdentityCheckLine2", null);
            Assert.Equal(0, FaceResult(photoFea, otherFea));
            SetLine("IdentityCheckLine2", "{\"PassLine\":" + (score - 0.01f).ToString(CultureInfo.InvariantCulture) + "}");
            Assert.Equal(1, FaceResult(photoFea, otherFea));
            SetLine("IdentityCheckLine2", "{\"PassLine\":" + (score + 0.01f).ToString(CultureInfo.InvariantCulture) + "}");
            Assert.Equal(0, FaceResult(otherFea));

            // Points examinee 20260102 at a photo file that is not there, so the feature
            // comparison cannot run and the notice fails with the plugin's error text.
            app.TaskSql("update Examinees set Photograph='none.jpg' where ExamineeId='20260102'");
            var nr = Face("20260102", photoFea);
            Assert.False(nr.Result);
            Assert.Equal("人脸识别时出错", nr.Message);
        }

        [Fact]
        public void IdentifyCheck_SavesThePassToTheExaminee()
        {
            SetLine("IdentityCheckLine1", "{\"PassLine\":0.7}");
            SetLine("IdentityCheckLine2", "{\"PassLine\":0.7}");
            // Resets both flags to 0 so the asserted CheckResult of 1 can only come from this
            // call.
            app.TaskSql("update Examinees set CheckResult=0, PhotoCheckResult=0 where ExamineeId=?", Examinee);
            var nr = Identity(photoFea, photoFea);
            Assert.True(nr.Result, nr.Message);
            Assert.Equal("1", ((Dictionary<string, string>)nr.ResultObj)["IdentityCheckResult"]);
            Assert.Equal(1L, app.TaskSql("select CheckResult from Examinees where ExamineeId=?", Examinee));
        }

        [Fact]
        public void IdentifyCheck_FailsFeaturesThatDisagreeOrMissThePhoto()
        {
            SetLine("IdentityCheckLine1", "{\"PassLine\":0.7}");
            SetLine("IdentityCheckLine2", "{\"PassLine\":0.7}");
            // Each tilted feature alone reaches 0.7 against the photo (≈0.743). FaceRecognition
            // therefore passes them, while they barely agree with each other (≈0.105).
            Assert.Equal(1, FaceResult(Tilt(1), Tilt(-1)));
            foreach (var feas in new[] { new[] { Tilt(1), Tilt(-1) }, new[] { otherFea, otherFea } })
            {
                // Starting each case with CheckResult=1, PhotoCheckResult=0 makes the asserted
                // "0|1" show what this call wrote.
                app.TaskSql("update Examinees set CheckResult=1, PhotoCheckResult=0 where ExamineeId=?", Examinee);
                var nr = Identity(feas);
                Assert.True(nr.Result, nr.Message);
                Assert.Equal("2", ((Dictionary<string, string>)nr.ResultObj)["IdentityCheckResult"]);
                Assert.Equal("0|1", app.TaskSql("select CheckResult||'|'||PhotoCheckResult from Examinees where ExamineeId=?", Examinee));
            }

            // With IdentityCheckLine1 gone, IdentifyCheck returns a failure with its
            // missing-configuration message instead of a result.
            SetLine("IdentityCheckLine1", null);
            var none = Identity(photoFea);
            Assert.False(none.Result);
            Assert.Equal("数据库中没有身份检测规则配置", none.Message);
        }

        [Fact]
        public void CmpFaceFea_ScoresTwoFeatures()
        {
            // A feature compared with itself scores 1 to four decimals. Swapping the arguments
            // gives the same score.
            Assert.Equal(1f, Cmp(photoFea, photoFea), 4);
            float other = Cmp(photoFea, otherFea);
            Assert.InRange(other, 0f, 0.99f);
            Assert.Equal(other, Cmp(otherFea, photoFea), 4);
        }

        [Fact]
        public void FingerTemplates_IdentifyTheirExaminee()
        {
            // Templates are registered with their examinee ids. Looking up "FP-B" must return 9,
            // and an unregistered template must fail.
            var list = new List<ExamineeFeaInfo> { new ExamineeFeaInfo { Id = 7, FingerFea = "FP-A" }, new ExamineeFeaInfo { Id = 9, FingerFea = "FP-B" } };
            Assert.True(app.Notify("IdentifyCheck", Notice4IdentifyCheck.AddFingerTmp, list).Result);
            var nr = app.Notify("IdentifyCheck", Notice4IdentifyCheck.IdentifyFingerTmp, "FP-B");
            Assert.True(nr.Result, nr.Message);
            Assert.Equal(9, nr.ResultObj);
            Assert.False(app.Notify("IdentifyCheck", Notice4IdentifyCheck.IdentifyFingerTmp, "FP-X").Result);
        }
    }
}
