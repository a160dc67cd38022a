/*
 * Runs an external command-line archiver to create, extend, extract, delete from and test
 * archives. Each public method builds an argument string from the given paths, the configured
 * level and an optional password switch, then hands it to WinExecAndWait32. WinExecAndWait32
 * starts the executable hidden and collects its standard output. It reports success only when the
 * process exits with code 0. The executable path and level are fixed per instance, and ExtractFile
 * alone goes through a four-slot semaphore, which Dispose closes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using RALLAREN.Core.Domain.Common;

namespace RALLAREN.Core.Widgets.ZipLibrary
{
    public class SevenZaHelper
    {
        /// <summary>
        /// 压缩等级枚举.压缩的时间随着压缩等级数的增加而增多，但压缩后文件大小没有很大的差别。
        /// </summary>
        public enum CompressLevel
        {
            /// <summary>
            /// The numeric value is what reaches the command line: methods cast Level to int and
            /// append it to -mx, so Level5 becomes "-mx5".
            /// </summary>
            Level0 = 0,
            Level1 = 1,
            Level3 = 3,
            Level5 = 5,
            Level7 = 7,
            Level9 = 9
        }

        /// <summary>
        /// Set once in the constructor and used by CompressFiles, CompressDirectory, AppendFile and
        /// both UnCompress overloads; DeleteFile, ExtractFile and IsInZip ignore it.
        /// </summary>
        private CompressLevel Level;
        private string _7z = string.Empty;

        /// <summary>
        ///     Initializes a new instance of the <see cref="SevenZaHelper" /> class.
        /// </summary>
        public SevenZaHelper(string zipExePath, CompressLevel level = CompressLevel.Level0)
        {
            _7z = zipExePath;
            Level = level;
            // Initial and maximum count are both 4, so four ExtractFile calls on this instance can
            // run their processes at once and a fifth waits.
            _semaphore = new Semaphore(4, 4);
        }

        /// <summary>
        ///     压缩目录下的所有文件
        /// </summary>
        /// <param name="sourceDir">目初始属性（目录、文件）</param>
        /// <param name="destZip">目的地压缩文件属性（目录、文件）</param>
        /// <param name="password">压缩密码</param>
        /// <param name="outMsg">输出信息</param>
        public bool CompressFiles(string sourceDir, string destZip, string password, out string outMsg)
        {
            outMsg = string.Empty;
            var ppArgs = GetPasswordArgs(password); //password processing arguments
            // Path.Combine adds a wildcard, so "C:\data" is passed as "C:\data\*" instead of the
            // folder itself.
            var sourceDir2 = Path.Combine(sourceDir, "*");

            // GetPasswordArgs already quotes its switch, so {2} is left bare; without a password
            // it is empty, leaving a double space. For example, Level3, "a.7z" and "C:\d" give: a
            // -t7z -ms=off -mhe=on -aoa -mx3 "a.7z"  "C:\d\*" -y.
            var strCmd = string.Format(
                @" a -t7z -ms=off -mhe=on -aoa -mx{0} ""{1}"" {2} ""{3}"" -y", (int) Level,
                destZip, ppArgs, sourceDir2);
            var retcode = -1;

            // outMsg ends up holding the process output, or the exception message if the process
            // could not be run.
            return WinExecAndWait32(_7z, strCmd, ProcessWindowStyle.Hidden, out outMsg, out retcode);
        }

        /// <summary>
        ///     压缩目录下的所有文件
        /// </summary>
        /// <param name="sourceDir">目初始属性（目录、文件）</param>
        /// <param name="destZip">目的地压缩文件属性（目录、文件）</param>
        /// <param name="password">压缩密码</param>
        /// <param name="outMsg">输出信息</param>
        public bool CompressDirectory(string sourceDir, string destZip, string password, out string outMsg)
        {
            outMsg = string.Empty;
            var ppArgs = GetPasswordArgs(password); //password processing arguments
            // Unlike CompressFiles, this writes the zip type and passes sourceDir without a
            // wildcard.
            var strCmd = string.Format(
                @" a -tzip -mx{0} ""{1}"" {2} ""{3}"" -y", (int) Level,
                destZip, ppArgs, sourceDir);
            var retcode = -1;

            return WinExecAndWait32(_7z, strCmd, ProcessWindowStyle.Hidden, out outMsg, out retcode);
        }

        /// <summary>
        ///     添加文件到已经存在的压缩包里
        /// </summary>
        /// <param name="sourceFile">初始文件名（全路径，可加文件名匹配如：*.doc）（支持目录）</param>
        /// <param name="destZip">目的地压缩文件（全路径如：c:\t\test.zip）</param>
        /// <param name="password">压缩密码</param>
        /// <param name="outMsg">输出信息</param>
        public bool AppendFile(string sourceFile, string destZip, string password, out string outMsg)
        {
            outMsg = string.Empty;
            var retCode = -1;
            var ppArgs = GetPasswordArgs(password); //password processing arguments
            // Uses the same add command as CompressDirectory on an existing destZip, with -r added
            // before the quoted source, which may itself contain a wildcard such as *.doc.
            var strCmd = string.Format(
                @" a -tzip -mx{0} ""{1}"" {2} -r ""{3}"" -y", (int) Level,
                destZip, ppArgs, sourceFile);
            return WinExecAndWait32(_7z, strCmd, ProcessWindowStyle.Hidden, out outMsg, out retCode);
        }

        /// <summary>
        ///     解压所有
        /// </summary>
        /// <param name="sourceZip">待解压的文件</param>
        /// <param name="destDirectory">解压到的目录</param>
        /// <param name="password">压缩密码</param>
        public bool UnCompress(string sourceZip, string destDirectory, string password, out int retcode, out string outMsg)
        {
            outMsg = string.Empty;
            retcode = -1;
            var ppArgs = GetPasswordArgs(password);
            // The output directory follows -o with no space, e.g. -o"C:\out". The caller receives
            // the raw exit code through retcode as well as the bool.
            var strCmd = string.Format(
                @" x -mx{0} ""{1}"" {2} -o""{3}"" -y", (int) Level, sourceZip,
                ppArgs, destDirectory);

            return WinExecAndWait32(_7z, strCmd, ProcessWindowStyle.Hidden, out outMsg, out retcode);
        }

        /// <summary>
        ///     解压指定文件
        /// </summary>
        /// <param name="sourceZip">待解压的文件</param>
        /// <param name="destDirectory">解压到的目录</param>
        /// <param name="password">压缩密码</param>
        /// <param name="pattern">文件匹配表达式（如：abc.doc，*.doc，*.* 等）</param>
        public bool UnCompress(string sourceZip, string destDirectory, string password, string pattern,
            out string outMsg)
        {
            outMsg = string.Empty;
            var retCode = -1;
            var ppArgs = GetPasswordArgs(password); //password processing arguments
            // The pattern is appended unquoted after the output directory, so a pattern containing
            // spaces splits into separate arguments.
            var strCmd = string.Format(
                @" x -mx{0} ""{1}"" {2} -o""{3}"" {4} -y", (int) Level,
                sourceZip, ppArgs, destDirectory, pattern);
            return WinExecAndWait32(_7z, strCmd, ProcessWindowStyle.Hidden, out outMsg, out retCode);
        }

        /// <summary>
        ///     删除文件
        /// </summary>
        /// <param name="sourceZip">压缩包</param>
        /// <param name="password">压缩包密码</param>
        /// <param name="pattern">文件匹配表达式（如：abc.doc，*.doc，*.* 等）</param>
        public bool DeleteFile(string sourceZip, string password, string pattern, out string outMsg)
        {
            outMsg = string.Empty;
            var retCode = -1;
            var ppArgs = GetPasswordArgs(password); //password processing arguments
            // No level switch here; the pattern goes in unquoted before a trailing -r.
            var strCmd = string.Format(@" d ""{0}"" {1} {2} -r ", sourceZip, ppArgs, pattern);
            return WinExecAndWait32(_7z, strCmd, ProcessWindowStyle.Hidden, out outMsg, out retCode);
        }

        /////引人线程技术解决大量文件解压报错问题20190814
        private Semaphore _semaphore;

        /// <summary>
        ///     解压指定文件
        /// </summary>
        /// <param name="sourceZip">待解压的文件</param>
        /// <param name="destDirectory">解压到的目录</param>
        /// <param name="password">压缩密码</param>
        /// <param name="pattern">文件匹配表达式（如：abc.doc，*.doc，*.* 等）</param>
        public bool ExtractFile(string sourceZip, string destDirectory, string password, string pattern,
            out string outMsg)
        {
            try
            {
                // Blocks while four other calls hold a slot; the finally block gives the slot back
                // whether WinExecAndWait32 returns or throws.
                _semaphore.WaitOne();

                outMsg = string.Empty;
                var retCode = -1; //默认失败
                var ppArgs = GetPasswordArgs(password); //password processing arguments
                // Uses the e command letter where UnCompress uses x, and passes no level switch.
                var strCmd = string.Format(
                    @" e ""{0}"" {1} -o""{2}"" {3} -y", sourceZip, ppArgs, destDirectory,
                    pattern);

                return WinExecAndWait32(_7z, strCmd, ProcessWindowStyle.Hidden, out outMsg, out retCode);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        ///     检查文件是否在压缩文件里
        /// </summary>
        /// <param name="sourceZip">压缩包</param>
        /// <param name="pattern">文件匹配表达式（如：abc.doc，*.doc，*.* 等）</param>
        public bool IsInZip(string sourceZip, string pattern, out string outMsg)
        {
            outMsg = string.Empty;
            var retCode = -1; //默认失败
            // No password is passed; the result is only whether the test command exits with code
            // 0.
            var strCmd = string.Format(@" t ""{0}"" {1} -r ", sourceZip, pattern);
            return WinExecAndWait32(_7z, strCmd, ProcessWindowStyle.Hidden, out outMsg, out retCode);
        }

        /// <summary>
        /// Hashes the whole file and returns its digest as lowercase hex; any exception, such as a
        /// missing file, yields an empty string.
        /// </summary>
        private string GetMD5HashFromFile(string fileName)
        {
            try
            {
                var file = new FileStream(fileName, FileMode.Open);
                var md5 = new MD5CryptoServiceProvider();
                var retVal = md5.ComputeHash(file);
                file.Close();

                var sb = new StringBuilder();
                // Each byte becomes two hex digits, e.g. 0x0A gives "0a", so the 16-byte digest
                // gives 32 characters.
                for (var i = 0; i < retVal.Length; i++)
                    sb.Append(retVal[i].ToString("x2"));
                return sb.ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 执行cmd命令
        /// </summary>
        private bool WinExecAndWait32(string FileName, string Args, ProcessWindowStyle Style, out string OutPut, out int ExitCode)
        {
            var flag = false;
            var startInfo = new ProcessStartInfo();
            startInfo.FileName = FileName;
            startInfo.Arguments = Args;
            var appDirectory=new AppDirectory();
            // The child runs in AppDirectory.ExamMonitorPath, so relative paths inside Args
            // resolve against that folder, not against this process's current directory.
            startInfo.WorkingDirectory = appDirectory.ExamMonitorPath;
            startInfo.RedirectStandardOutput = true;
            // Redirecting standard output requires UseShellExecute to be false.
            startInfo.UseShellExecute = false;
            startInfo.WindowStyle = Style;
            startInfo.CreateNoWindow = true;
            var process = new Process();
            process.StartInfo = startInfo;
            var output = new StringBuilder();
            // The handler closes over this call's own builder, so concurrent calls on one instance
            // keep their output separate.
            process.OutputDataReceived += (sender, outLine) => OutputHandler(output, outLine);
            OutPut = string.Empty;
            // 65535 remains the exit code if starting or waiting throws before the real code is
            // read.
            ExitCode = 65535;
            try
            {
                process.Start();
                process.BeginOutputReadLine();
                // Parameterless WaitForExit also waits for the asynchronous output stream to
                // finish, so the builder is complete before ToString.
                process.WaitForExit();
                ExitCode = process.ExitCode;
                OutPut = output.ToString();
                process.Close();
                // Any nonzero exit code counts as failure, though its text is still returned in
                // OutPut.
                flag = ExitCode == 0;
            }
            catch (Exception ex)
            {
                flag = false;
                // On an exception the caller gets only its message; any output collected so far is
                // discarded.
                OutPut = ex.Message;
            }

            return flag;
        }

        private void OutputHandler(StringBuilder output, DataReceivedEventArgs outLine)
        {
            // The final callback carries null Data at end of stream and is skipped, as are empty
            // lines; each other line gets a CRLF.
            if (!string.IsNullOrEmpty(outLine.Data)) output.AppendFormat("{0}\r\n", outLine.Data);
        }

        /// <summary>
        ///     处理密码参数
        /// </summary>
        /// <param name="password">密码</param>
        /// <returns>返回带密码的命令行处理字串</returns>
        private string GetPasswordArgs(string password)
        {
            // The whole switch is wrapped in quotes, so "abc" yields "-pabc" including the quotes;
            // null or empty gives an empty string.
            return string.IsNullOrEmpty(password) ? "" : string.Format("\"-p{0}\"", password);
        }

        public void Dispose()
        {
            // After this, ExtractFile on the same instance can no longer wait on the semaphore.
            _semaphore.Close();
        }
    }
}
