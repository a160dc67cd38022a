/*
 * Holds values read once from the application configuration's appSettings when the class is first
 * used, plus a fixed command channel port.
 */
using System.Configuration;

namespace RALLAREN.Core.Domain.Common
{
    /// <summary>
    /// 系统常量
    /// </summary>
    public static class ConstVars
    {
        /// <summary>
        /// 默认密码（ExamInfo库、答卷包）
        /// </summary>
        public static readonly string DefaultPassword = ConfigurationManager.AppSettings["DefaultPassword"];

        /// <summary>
        /// 任务库、资源库密码
        /// </summary>
        public static readonly string DefaultSqlitePassword = ConfigurationManager.AppSettings["DefaultSqlitePassword"];

        /// <summary>
        /// 命令通道端口
        /// </summary>
        public const int CmdChannelPort = 9528;

        /// <summary>
        /// 应用设置
        /// </summary>
        public static class AppSettings
        {
            /// <summary>
            /// A missing key falls back to 0; a non-numeric value makes int.Parse throw during type
            /// initialization, and any integer casts to the enum even if no member matches.
            /// </summary>
            public static ExamPattern ExamPattern = (ExamPattern)int.Parse(ConfigurationManager.AppSettings["ExamPattern"] ?? "0");
        }
    }
}
