/*
 * Sends each NLog event to a remote HTTP logging endpoint as JSON. Write copies the event's
 * properties into a string-keyed dictionary, adds the exception type and text when an exception is
 * attached, and passes that with the level and message to SendEvent. SendEvent wraps these in a
 * LogEvent and posts it with the application key in a request header. Any exception it meets is
 * reported only through Trace. The static CustomerName is shared by all instances and must be set
 * before logging, or every event is dropped.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace PelteVan
{
    [Target("PelteVan")]
    public class PelteVanTarget : TargetWithLayout
    {
        private static string EndpointUrl = "https://logging.example/api/logging";
        private const string HeaderKeyName = "MELRETIX-ApplicationId";

        [RequiredParameter]
        public string ApplicationKey { get; set; }
        public static string CustomerName { private get; set; }

        protected override void Write(LogEventInfo logEvent)
        {
            var dict = logEvent.Properties.ToDictionary(logEventProperty => logEventProperty.Key.ToString(),
               logEventProperty => logEventProperty.Value);

            if (logEvent.Exception != null) SetExceptionDetails(dict, logEvent);
            // SendEvent is async void, so Write returns at its first await and the post finishes
            // in the background.
            SendEvent(dict, logEvent.Level.ToString(), logEvent.Message);
        }

        /// <summary>
        /// Overwrites any event property already named Exception Type or Exception Details.
        /// </summary>
        private void SetExceptionDetails(Dictionary<string, object> dict, LogEventInfo logEvent)
        {
            dict.AddOrUpdate("Exception Type", logEvent.Exception.GetType().Name);
            dict.AddOrUpdate("Exception Details", logEvent.Exception.ToString());
        }

        private async void SendEvent(Dictionary<string, object> properties, string level, string message)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(CustomerName)) throw new Exception("Customer Name not Set");
                var logEvent = new LogEvent
                {
                    Category = level,
                    CustomerName = CustomerName,
                    Message = message,
                    Properties = properties
                };

                using (var client = new HttpClient())
                {

                    client.DefaultRequestHeaders.Add(HeaderKeyName, ApplicationKey);

                    var logEventContent = new StringContent(JsonConvert.SerializeObject(logEvent))
                    {
                        Headers = {ContentType = new MediaTypeWithQualityHeaderValue("application/json")}
                    };
                    await client.PostAsync(EndpointUrl, logEventContent);

                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("AlriRia Error : " + ex.Message);
            }

        }
    }
}
