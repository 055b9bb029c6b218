// Stands in for Firebase (app dependency check and Remote Config): no server, GetValue answers the defaults set, tasks complete at once and their continuations run inline.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available }

    public static class FirebaseApp
    {
        public static ImmediateTask<DependencyStatus> CheckAndFixDependenciesAsync() => new ImmediateTask<DependencyStatus>(() => DependencyStatus.Available);
    }

    // A finished task whose ContinueWith runs at once on the caller's thread; tasks continued inside it do the same.
    public class ImmediateTask<T> : Task<T>
    {
        public ImmediateTask(Func<T> result) : base(result)
        {
            RunSynchronously();
        }

        public new Task ContinueWith(Action<Task<T>> continuation) =>
            base.ContinueWith(continuation, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, InlineScheduler.Instance);
    }

    internal class InlineScheduler : TaskScheduler
    {
        public static readonly InlineScheduler Instance = new InlineScheduler();

        protected override void QueueTask(Task task) => TryExecuteTask(task);
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => TryExecuteTask(task);
        protected override IEnumerable<Task> GetScheduledTasks() => Enumerable.Empty<Task>();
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

        public static Task FetchAsync(TimeSpan cacheExpiration) => Task.CompletedTask;

        public static bool ActivateFetched() => false;

        public static ConfigValue GetValue(string key) => new ConfigValue(defaults.TryGetValue(key, out var value) ? value : null);
    }
}
