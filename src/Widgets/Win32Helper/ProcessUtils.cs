/*
 * Controls processes: ends every running process with a given name along with its child processes,
 * and runs a program without a console window, blocking until it exits and returning its exit
 * code.
 */
using System;
using System.Diagnostics;

namespace RALLAREN.Core.Widgets.Win32Helper
{
    /// <summary>
    /// 进程工具
    /// </summary>
    public static class ProcessUtils
    {
        /// <summary>
        /// 结束指定名称的全部进程
        /// </summary>
        public static void KillProcess(string processName)
        {
            foreach (Process p in Process.GetProcessesByName(processName))
            {
                try
                {
                    // Kill(true) ends the whole process tree. An exception, such as one for a
                    // process that has already exited, is swallowed so the remaining processes are
                    // still handled. Each process gets up to 2000 ms to exit before the next.
                    p.Kill(true);
                    p.WaitForExit(2000);
                }
                catch (Exception)
                {
                }
                finally
                {
                    p.Dispose();
                }
            }
        }

        /// <summary>
        /// 执行程序并等待其结束，返回退出码
        /// </summary>
        public static int WinExecAndWait32(string fileName, string args, ProcessWindowStyle style)
        {
            ProcessStartInfo psi = new ProcessStartInfo(fileName, args);
            psi.WindowStyle = style;
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            using (Process p = Process.Start(psi))
            {
                // WaitForExit has no timeout here, so the call blocks for as long as the started
                // program runs.
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
