// Stand-in for the Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes
// packages (App Center crash and analytics reporting), which no package registry here serves.
// It has only the members the project calls. Nothing is sent anywhere: events and errors are kept
// in memory, where they can be read back.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// Starts the reporting services. Reporting counts as enabled once Start has been given a secret.
    /// </summary>
    public static class AppCenter
    {
        private static readonly object sync = new object();
        private static string appSecret;
        private static readonly List<Type> services = new List<Type>();

        /// <summary>
        /// The secret given to <see cref="Start"/>, or null before it is called.
        /// </summary>
        public static string AppSecret
        {
            get { lock (sync) return appSecret; }
        }

        /// <summary>
        /// The service types given to <see cref="Start"/>.
        /// </summary>
        public static IReadOnlyList<Type> Services
        {
            get { lock (sync) return services.ToArray(); }
        }

        /// <summary>
        /// Keeps the secret and the services to start.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            lock (sync)
            {
                AppCenter.appSecret = appSecret;
                AppCenter.services.Clear();
                AppCenter.services.AddRange(services ?? new Type[0]);
            }
        }

        /// <summary>
        /// True once <see cref="Start"/> has been given a secret.
        /// </summary>
        public static Task<bool> IsEnabledAsync()
        {
            lock (sync)
            {
                return Task.FromResult(!string.IsNullOrEmpty(appSecret));
            }
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>
    /// Keeps the events it is given, with their properties.
    /// </summary>
    public class Analytics
    {
        private static readonly List<KeyValuePair<string, IDictionary<string, string>>> events = new List<KeyValuePair<string, IDictionary<string, string>>>();

        /// <summary>
        /// The events tracked so far, oldest first.
        /// </summary>
        public static IReadOnlyList<KeyValuePair<string, IDictionary<string, string>>> Events
        {
            get { lock (events) return events.ToArray(); }
        }

        /// <summary>
        /// Keeps an event by name with its properties.
        /// </summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (events)
            {
                events.Add(new KeyValuePair<string, IDictionary<string, string>>(name, properties));
            }
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// Keeps the errors it is given, with their properties.
    /// </summary>
    public class Crashes
    {
        private static readonly List<KeyValuePair<Exception, IDictionary<string, string>>> errors = new List<KeyValuePair<Exception, IDictionary<string, string>>>();

        /// <summary>
        /// The errors tracked so far, oldest first.
        /// </summary>
        public static IReadOnlyList<KeyValuePair<Exception, IDictionary<string, string>>> Errors
        {
            get { lock (errors) return errors.ToArray(); }
        }

        /// <summary>
        /// Keeps a handled error with its properties.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            lock (errors)
            {
                errors.Add(new KeyValuePair<Exception, IDictionary<string, string>>(exception, properties));
            }
        }
    }
}
