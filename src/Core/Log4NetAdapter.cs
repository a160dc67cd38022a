/*
 * Wraps a named log4net logger that is configured from the application's XML config. The
 * constructor writes a start banner, and Close writes an end banner. Log maps each LoggerType to a
 * log4net level and formats the message with its arguments.
 */
using System;
using log4net;
using log4net.Config;
using UTBase;

namespace RALLAREN.Core.Core
{
    /// <summary>
    /// log4net日志记录
    /// </summary>
    public class Log4NetAdapter : ILogger
    {
        #region Fields

        private const string LoggerName = "RALLAREN-Core-Log";

        private ILog _logger;

        public Log4NetAdapter()
        {
            XmlConfigurator.Configure();
            _logger = LogManager.GetLogger(LoggerName);
            Open();
        }

        /// <summary>
        /// This is a fallback for when Close was never called. An explicit Close suppresses
        /// finalization, so the end banner is written once in that case.
        /// </summary>
        ~Log4NetAdapter()
        {
            Close();
        }

        public void Close()
        {
            // Suppressing first stops the finalizer from running Close again after an explicit
            // call.
            GC.SuppressFinalize(this);
            _logger.Info("=============================================================");
            // The timestamp uses year/month/day,hours:minutes:seconds,milliseconds with local
            // time.
            _logger.Info("EndTime:   " + DateTime.Now.ToString("yyyy/MM/dd,HH:mm:ss,fff"));
            _logger.Info("============================================================*");
        }


        #endregion Fields

        #region Methods

        /// <summary>
        /// msg is used as a format string, so literal braces in it must be doubled when args are
        /// passed. A LoggerType with no case writes nothing, and the method returns true in every
        /// case.
        /// </summary>
        public bool Log(UTBase.LoggerType ntype, string msg, params object[] args)
        {
            switch (ntype)
            {
                case UTBase.LoggerType.Fatal:
                    {
                        _logger.FatalFormat(msg, args);
                    }
                    break;
                case UTBase.LoggerType.Exception:
                    {
                        _logger.ErrorFormat(msg, args);
                    }
                    break;
                case UTBase.LoggerType.Warning:
                    {
                        _logger.WarnFormat(msg, args);
                    }
                    break;
                case UTBase.LoggerType.Infomation:
                    {
                        _logger.InfoFormat(msg, args);
                    }
                    break;
                case UTBase.LoggerType.Verbose:
                    {
                        // log4net has no Verbose level, so the entry goes to Info with a prefix.
                        // For example, Log(Verbose, "Step {0}", 3) writes "[Verbose]Step 3".
                        _logger.InfoFormat("[Verbose]" + msg, args);
                    }
                    break;
                case UTBase.LoggerType.Debug:
                    {
                        _logger.DebugFormat(msg, args);
                    }
                    break;
                case UTBase.LoggerType.Lower:
                    {
                        // Lower is logged like Verbose but with its own prefix, which lets its
                        // entries be told apart within the Info output.
                        _logger.InfoFormat("[Lower]" + msg, args);
                    }
                    break;
            }

            return true;
        }

        public void Open()
        {
            _logger.Info("*============================================================");
            _logger.Info("Subject:   mileFen Utmk Client Log File");
            _logger.Info("BeginTime: " + DateTime.Now.ToString("yyyy/MM/dd,HH:mm:ss,fff"));
            _logger.Info("=============================================================");
        }

        #endregion Methods
    }
}
