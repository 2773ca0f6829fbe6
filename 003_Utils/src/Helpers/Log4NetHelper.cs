/*
 * Extension methods on log4net's ILog put two process-wide switches in front of every write:
 * ActiveLog gates all levels, and DebugInfo also gates debug messages. The overloads that take a
 * LogException write its wrapped exception and mark it as logged, so a single LogException reaches
 * the log at most once, whatever level or call site reports it later. Messages that pass the
 * switches still go through log4net's own level filtering.
 */
using log4net;

namespace Utils.Helpers
{
    public static class Log4NetHelper
    {
        #region Fields

        /// <summary>
        /// Null means the switch was never set; the getters then read it as true, so logging stays
        /// on until something sets false.
        /// </summary>
        private static bool? _activeLog = null;
        private static bool? _debugInfo = null;

        #endregion Fields

        #region Properties

        public static bool ActiveLog
        {
            // Set to true by default
            get => _activeLog ?? true;
            set
            {
                // The first assignment always stores the value, turning the unset null into an
                // explicit true or false.
                if (_activeLog != value || _activeLog == null)
                    _activeLog = value;
            }
        }

        public static bool DebugInfo
        {
            // Set to true by default
            get => _debugInfo ?? true;
            set
            {
                if (_debugInfo != value || _debugInfo == null)
                    _debugInfo = value;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The LogIs...Enabled checks report only log4net's configured level and ignore ActiveLog
        /// and DebugInfo, so one can be true while the matching Log call writes nothing.
        /// </summary>
        public static bool LogIsDebugEnabled(this ILog log)
        {
            return log.IsDebugEnabled;
        }

        public static void LogDebug(this ILog log, object message)
        {
            if (ActiveLog && DebugInfo)
                log.Debug(message);
        }

        public static void LogDebug(this ILog log, object message, LogException exception)
        {
            // Logged is checked and then set before writing, so a repeat call with the same
            // LogException is skipped, even at another level. With DebugInfo off the flag stays
            // unset, so a later error-level call still writes the exception.
            if (ActiveLog && DebugInfo && !exception.Logged)
            {
                exception.Logged = true;
                log.Debug(message, exception.OriginalException);
            }
        }

        public static bool LogIsErrorEnabled(this ILog log)
        {
            return log.IsErrorEnabled;
        }

        public static void LogError(this ILog log, object message)
        {
            if (ActiveLog)
                log.Error(message);
        }

        public static void LogError(this ILog log, object message, LogException exception)
        {
            if (ActiveLog && !exception.Logged)
            {
                exception.Logged = true;
                log.Error(message, exception.OriginalException);
            }
        }

        public static bool LogIsFatalEnabled(this ILog log)
        {
            return log.IsFatalEnabled;
        }

        public static void LogFatal(this ILog log, object message)
        {
            if (ActiveLog)
                log.Fatal(message);
        }

        public static void LogFatal(this ILog log, object message, LogException exception)
        {
            if (ActiveLog && !exception.Logged)
            {
                exception.Logged = true;
                log.Fatal(message, exception.OriginalException);
            }
        }

        public static bool LogIsInfoEnabled(this ILog log)
        {
            return log.IsInfoEnabled;
        }

        public static void LogInfo(this ILog log, object message)
        {
            if (ActiveLog)
                log.Info(message);
        }

        public static void LogInfo(this ILog log, object message, LogException exception)
        {
            if (ActiveLog && !exception.Logged)
            {
                exception.Logged = true;
                log.Info(message, exception.OriginalException);
            }
        }

        public static bool LogIsWarnEnabled(this ILog log)
        {
            return log.IsWarnEnabled;
        }

        public static void LogWarn(this ILog log, object message)
        {
            if (ActiveLog)
                log.Warn(message);
        }

        public static void LogWarn(this ILog log, object message, LogException exception)
        {
            if (ActiveLog && !exception.Logged)
            {
                exception.Logged = true;
                log.Warn(message, exception.OriginalException);
            }
        }

        #endregion Methods
    }
}
