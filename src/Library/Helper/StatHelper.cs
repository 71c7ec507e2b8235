/*
 * Sends exceptions, log entries and feature-usage events through the default Exceptionless client.
 * Init sets that client's API key and server URL. Each event carries the identity and device tag
 * that SetUserId last stored.
 */
using System;
using Exceptionless;

namespace Library.Helper {
    public static class StatHelper {
        static String userId = "00000000";
        static String deviceName = "Unknow";

        public static void Init(String url, String key) {
            Exceptionless.ExceptionlessClient.Default.Configuration.ApiKey = key;
            Exceptionless.ExceptionlessClient.Default.Configuration.ServerUrl = url;
        }

        /// <summary>
        /// Later submissions attach these values. A null argument makes them skip that field.
        /// </summary>
        public static void SetUserId(String id, String deviceType) {
            userId = id;
            deviceName = deviceType;
        }

        public static void SubmitException(Exception ex) {
            Exceptionless.EventBuilder builder = Exceptionless.ExceptionlessClient.Default.CreateException(ex);
            if (userId != null) {
                builder = builder.SetUserIdentity(userId);
            }
            if (deviceName != null) {
                builder = builder.AddTags(deviceName);
            }
            // Attaches the stack trace text as an extra object on the event.
            builder = builder.AddObject(ex.StackTrace, null, null, null, false);
            builder.Submit();
        }

        public static void SubmitLog(String source, String message, Exceptionless.Logging.LogLevel level, params object[] attachments) {
            Exceptionless.EventBuilder builder = Exceptionless.ExceptionlessClient.Default.CreateLog(source, message, level);
            if (userId != null) {
                builder = builder.SetUserIdentity(userId);
            }
            if (deviceName != null) {
                builder = builder.AddTags(deviceName);
            }
            // Each extra argument is attached to the event as its own object, in the order given.
            foreach (var i in attachments) {
                builder = builder.AddObject(i, null, null, null, false);
            }

            builder.Submit();
        }

        public static void SubmitFeatureUsage(String feature) {
            Exceptionless.EventBuilder builder = Exceptionless.ExceptionlessClient.Default.CreateFeatureUsage(feature);
            if (userId != null) {
                builder = builder.SetUserIdentity(userId);
            }
            if (deviceName != null) {
                builder = builder.AddTags(deviceName);
            }
            builder.Submit();
        }
    }
}
