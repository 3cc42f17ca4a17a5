/*
 * Wraps an NLog logger named after a type or a given name, and forwards messages at verbose,
 * debug, info, warning and error levels. Overloads that take a property dictionary build a
 * LogEventInfo through CreateLogEvent, so extra key-value pairs travel with the event. A static
 * switch gates verbose output for every instance, and a static customer code is handed to
 * PelteVanTarget.
 */
namespace Braremex.Common
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using NLog;
    using PelteVan;

    [DebuggerStepThrough]
    public class Log
    {
        private readonly Logger _logger;

        /// <summary>
        /// Private, so instances come only from CreateFor; blank or whitespace-only names are
        /// rejected with ArgumentNullException.
        /// </summary>
        private Log(string objectName)
        {
            if (string.IsNullOrWhiteSpace(objectName))
            {
                throw new ArgumentNullException("objectName");
            }

            this._logger = LogManager.GetLogger(objectName);
        }

        /// <summary>
        /// Shared by all Log instances; while it is false, Verbose calls are dropped before they
        /// reach NLog.
        /// </summary>
        public static bool VerboseMode { get; set; }

        /// <summary>
        /// Uses the short type name without its namespace, so same-named types in different
        /// namespaces log under the same name.
        /// </summary>
        public static Log CreateFor<T>()
        {
            return new Log(typeof(T).Name);
        }

        public static Log CreateFor(string objectName)
        {
            return new Log(objectName);
        }

        /// <summary>
        /// Assigns a static value, so it applies process-wide rather than to this instance.
        /// </summary>
        public static void SetCustomerCode(string customerCode)
        {
            PelteVanTarget.CustomerName = customerCode;
        }

        /// <summary>
        /// Written at NLog's Trace level.
        /// </summary>
        public void Verbose(string message)
        {
            if (Log.VerboseMode)
            {
                this._logger.Trace(message);
            }
        }

        public void Debug(string message)
        {
            this._logger.Debug(message);
        }

        public void Info(string message)
        {
            this._logger.Info(message);
        }

        public void Info(string message, Dictionary<string, object> properties)
        {
            var eventInfo = this.CreateLogEvent(LogLevel.Info, message, properties);
            this._logger.Log(eventInfo);
        }

        public void Warning(string message)
        {
            this._logger.Warn(message);
        }

        public void Error(Exception ex)
        {
            this._logger.Error(ex);
        }

        /// <summary>
        /// The event carries an empty message, so the exception and the properties are its content.
        /// </summary>
        public void Error(Exception ex, Dictionary<string, object> properties)
        {
            var eventInfo = this.CreateLogEvent(LogLevel.Error, string.Empty, properties, ex);
            this._logger.Log(eventInfo);
        }

        public void Error(string message)
        {
            this._logger.Error(message);
        }

        public void Error(string message, Dictionary<string, object> properties)
        {
            var eventInfo = this.CreateLogEvent(LogLevel.Error, message, properties);
            this._logger.Log(eventInfo);
        }

        public void Error(Exception ex, string message)
        {
            this._logger.Error(ex, message);
        }

        /// <summary>
        /// Builds the event by hand and stamps it with this logger's name, so it is attributed to
        /// the same source as the plain overloads; a null properties dictionary adds nothing.
        /// </summary>
        private LogEventInfo CreateLogEvent(LogLevel level, string message, Dictionary<string, object> properties, Exception ex = null)
        {
            LogEventInfo eventInfo = new LogEventInfo();
            eventInfo.Level = level;
            eventInfo.Message = message;
            eventInfo.LoggerName = this._logger.Name;
            if (ex != null)
            {
                eventInfo.Exception = ex;
            }

            if (properties != null)
            {
                foreach (var prop in properties)
                {
                    // Overwrites an earlier property with the same key instead of throwing, as Add
                    // would.
                    eventInfo.Properties.AddOrUpdate<object, object>(prop.Key, prop.Value);
                }
            }

            return eventInfo;
        }
    }
}
