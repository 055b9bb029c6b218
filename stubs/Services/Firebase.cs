// Stands in for Firebase (app dependency check, Remote Config and the main-thread task extension): no server, GetValue answers the defaults set, tasks complete at once; a plain ContinueWith runs on a worker thread, ContinueWithOnMainThread on the main thread during a frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available }

    public static class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
    }
}

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        public static Task ContinueWithOnMainThread(this Task task, Action<Task> continuation) =>
            task.ContinueWith(t => UnityEngine.Host.RunOnMainThread(() => continuation(t)), TaskContinuationOptions.ExecuteSynchronously);

        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation) =>
            task.ContinueWith(t => UnityEngine.Host.RunOnMainThread(() => continuation(t)), TaskContinuationOptions.ExecuteSynchronously);
    }
}

namespace Firebase.RemoteConfig
{
    public class ConfigSettings
    {
        public bool IsDeveloperMode { get; set; }
    }

    public struct ConfigValue
    {
        private readonly object value;

        public ConfigValue(object value)
        {
            this.value = value;
        }

        public bool BooleanValue => Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        public double DoubleValue => Convert.ToDouble(value, CultureInfo.InvariantCulture);
    }

    public static class FirebaseRemoteConfig
    {
        private static readonly Dictionary<string, object> defaults = new Dictionary<string, object>();

        public static ConfigSettings Settings { get; set; } = new ConfigSettings();

        public static void SetDefaults(IDictionary<string, object> values)
        {
            foreach (var pair in values)
                defaults[pair.Key] = pair.Value;
        }

        /// <summary>
        /// Completes at once without contacting a server and ignores cacheExpiration, unlike
        /// Firebase, which fetches values remotely.
        /// </summary>
        public static Task FetchAsync(TimeSpan cacheExpiration) => Task.CompletedTask;

        /// <summary>
        /// Always false, because nothing is ever fetched; Firebase returns true when fetched values
        /// were activated.
        /// </summary>
        public static bool ActivateFetched() => false;

        public static ConfigValue GetValue(string key) => new ConfigValue(defaults.TryGetValue(key, out var value) ? value : null);
    }
}
