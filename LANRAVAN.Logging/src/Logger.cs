/*
 * Sends log messages and exceptions to Sentry and passes each one to an optional second ILogger.
 * The constructor sets up the Sentry SDK, which is static and so shared by the whole process.
 * Every public method ends in either LogEvent, which captures a message, or LogExceptionInternal,
 * which captures an exception. Both first run the scope callback and attach any extra data to the
 * current Sentry scope. Errors inside logging are swallowed, so these methods never throw to the
 * caller. The scope callback is read again on each call, so it only affects events logged after
 * SetConfigureScopeAction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using LANRAVAN.Infrastructure.Extensions;
using Sentry;
using Sentry.Protocol;

namespace LANRAVAN.Logging
{
    public class Logger
    {
        /// <summary>
        /// Optional second sink. It gets the same message, level and data after each Sentry
        /// capture. In LogEvent it also gets them as a fallback when the Sentry steps throw.
        /// </summary>
        private readonly ILogger _additionalLogger;
        /// <summary>
        /// Null until SetConfigureScopeAction is called; while null, no custom scope changes are
        /// made.
        /// </summary>
        private Action<Scope> _configureScopeAction;

        public Logger(string sentryDSN, string releaseVersion, ILogger additionalLogger = null)
        {
            // Nothing here is inside a try/catch, so unlike the logging methods, a failure during
            // setup reaches the caller.
            SentrySdk.Init(c =>
            {
                c.Release = releaseVersion;
                c.Dsn = sentryDSN;
            });

            _additionalLogger = additionalLogger;
        }

        public void SetConfigureScopeAction(Action<Scope> configureScopeAction)
        {
            // Replaces any earlier callback; only one is kept.
            _configureScopeAction = configureScopeAction;
        }

        public void LogBreadCrumble(string message, IDictionary<string, string> data)
        {
            // Breadcrumbs are not sent alone; Sentry attaches them to events captured later. Type
            // and category are passed as null.
            SentrySdk.AddBreadcrumb(message, null, null, data);
        }

        /// <summary>
        /// Log an exception with the default Error ErrorLevel
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="extraData"></param>
        public void LogException(Exception ex, object extraData = null)
        {
            LogExceptionInternal(ex, data: extraData);
        }

        /// <summary>
        /// Log an error with the default Error ErrorLevel
        /// </summary>
        /// <param name="message"></param>
        /// <param name="extraData"></param>
        public void LogException(string message, object extraData = null)
        {
            LogEvent(message, ErrorLevel.Error, extraData);
        }

        /// <summary>
        /// Log a crash (actually just syntactic sugar over Log exception)
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="extraData"></param>
        public void LogCrash(Exception ex, object extraData = null)
        {
            LogExceptionInternal(ex, ErrorLevel.Fatal, extraData);
        }


        /// <summary>
        /// Log a debug (NOT an exception, just a message at the moment
        /// </summary>
        /// <param name="message"></param>
        /// <param name="extraData"></param>
        public void LogDebug(string message, object extraData = null)
        {
            LogEvent(message, ErrorLevel.Debug, extraData);
        }

        /// <summary>
        /// Log an info event
        /// </summary>
        /// <param name="message"></param>
        /// <param name="extraData"></param>
        public void LogInfo(string message, object extraData = null)
        {
            LogEvent(message, ErrorLevel.Info, extraData);
        }

        /// <summary>
        /// Log a warning
        /// </summary>
        /// <param name="message"></param>
        /// <param name="extraData"></param>
        public void LogWarning(string message, object extraData = null)
        {
            LogEvent(message, ErrorLevel.Warning, extraData);
        }

        /// <summary>
        /// Log an exception as a warning
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="extraData"></param>
        public void LogWarning(Exception ex, object extraData = null)
        {

            LogExceptionInternal(ex, ErrorLevel.Warning, extraData);
        }

        /// <summary>
        /// Log a custom event (sentry)
        /// </summary>
        /// <param name="message"></param>
        /// <param name="level"></param>
        /// <param name="data"></param>
        public void LogEvent(string message, ErrorLevel level = ErrorLevel.Info, object data = null)
        {
            try
            {
                // The message is shortened before both Sentry and the second logger see it, so
                // both get the same text.
                message = FormatForSentry(message);

                SentrySdk.ConfigureScope((scope) =>
                {
                    _configureScopeAction?.Invoke(scope);
                    scope.SetExtra("additional-data", data);
                });
                // For a level outside the enum, ToSentryErrorLevel throws. The catch below then
                // still passes the message to the second logger.
                SentrySdk.CaptureMessage(message, ToSentryErrorLevel(level));
                _additionalLogger?.Log(message, level, data);
            }
            catch
            {
                // Fallback when any Sentry step above threw. Any error from the second logger here
                // is also swallowed, so LogEvent never throws.
                try
                {
                    _additionalLogger?.Log(message, level, data);

                }
                catch
                {
                    //Fail silently
                }
            }
        }

        /// <summary>
        /// Convenience method to log an exception and return a specific value, e.g. for when the state of a connection is unknown
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="action"></param>
        /// <param name="defaultReturnValue"></param>
        /// <returns></returns>
        public T LogAndSwallowOnException<T>(Func<T> action, T defaultReturnValue)
        {
            try
            {
                return action();
            }
            catch (Exception e)
            {
                // The anonymous IsHandled flag goes to Sentry as the "additional-data" extra, and
                // the event is logged at Error level.
                LogException(e, new { IsHandled = true });
                return defaultReturnValue;
            }
        }

        /// <summary>
        /// Convenience method to run an action, logging and swallowing any exception it throws
        /// </summary>
        /// <param name="action"></param>
        public void LogAndSwallowOnException(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                LogException(e, new { IsHandled = true });
            }
        }

        /// <summary>
        /// Unlike LogEvent, this sets the level on the scope rather than passing it to the capture
        /// call. When Sentry throws, the second logger is not called as a fallback.
        /// </summary>
        private void LogExceptionInternal(Exception ex, ErrorLevel level = ErrorLevel.Error, object data = null)
        {
            try
            {
                SentrySdk.ConfigureScope((scope) =>
                {
                    _configureScopeAction?.Invoke(scope);
                    scope.Level = ToSentryErrorLevel(level);
                    scope.SetExtra("additional-data", data);
                });
                SentrySdk.CaptureException(ex);
                SentrySdk.ConfigureScope((scope) => scope.Level = null);
                // The second logger receives a string form of the exception, not the exception
                // object.
                _additionalLogger?.Log(ex.ToVerboseString(), level, data);
            }
            catch
            {
                //Fail silently, we don't want logging to cause the application to crash
            }
        }

        /// <summary>
        /// Messages longer than 1000 characters are cut to their first 999. For example, a
        /// 1500-character message becomes 999 characters, while one of exactly 1000 passes
        /// unchanged. A null message throws here, and LogEvent's catch sends it to the second
        /// logger instead.
        /// </summary>
        private string FormatForSentry(string message)
        {
            if (message.Length > 1000) //Sentry has some max length requirements
            {
                return message.Substring(0, 999);
            }

            return message;
        }

        /// <summary>
        /// One-to-one mapping. The default branch is reached only by values cast from outside the
        /// enum.
        /// </summary>
        private SentryLevel ToSentryErrorLevel(ErrorLevel errorLevel)
        {
            switch (errorLevel)
            {
                case ErrorLevel.Debug:
                    return SentryLevel.Debug;
                case ErrorLevel.Error:
                    return SentryLevel.Error;
                case ErrorLevel.Fatal:
                    return SentryLevel.Fatal;
                case ErrorLevel.Info:
                    return SentryLevel.Info;
                case ErrorLevel.Warning:
                    return SentryLevel.Warning;
                default:
                    throw new NotSupportedException($"No sentry error level {errorLevel}");
            }
        }
    }
}
