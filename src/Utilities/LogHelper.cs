/*
 * Gives the program one log4net logger, created on first use under a lock so that concurrent first
 * calls build it only once. Creating it applies log4net's basic configuration, a console appender,
 * to this assembly's repository. DealException logs the exception's message together with the
 * exception at Info level.
 */
using System;
using log4net;
using log4net.Config;

namespace GalraZo.Utilities
{
    /// <summary>
    /// The shared log4net logger, writing to the console.
    /// </summary>
    public class LogHelper
    {
        private static readonly object InitlockObj = new object();
        private static LogHelper _instrance;

        protected LogHelper()
        {
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(LogHelper).Assembly));
            ExceptionLogger = LogManager.GetLogger(typeof(LogHelper));
        }

        public static LogHelper GetInstance()
        {
            lock (InitlockObj)
            {
                if (_instrance == null)
                {
                    _instrance = new LogHelper();
                }
            }
            return _instrance;
        }

        public ILog ExceptionLogger { get; private set; }

        public void DealException(Exception ex)
        {
            ExceptionLogger.Info(ex.Message, ex);
        }
    }
}
