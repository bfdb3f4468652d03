// Stand-in for the Firebase Unity SDK (Firebase, Firebase.RemoteConfig): initialisation reports available; a
// fetch has no server, so the remote values are the defaults that were set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public sealed class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
    }
}

namespace Firebase.RemoteConfig
{
    public struct ConfigValue
    {
        internal ConfigValue(string value) => StringValue = value;

        public string StringValue { get; }
    }

    public static class FirebaseRemoteConfig
    {
        private static readonly Dictionary<string, object> Defaults = new Dictionary<string, object>();

        public static void SetDefaults(IDictionary<string, object> defaults)
        {
            Defaults.Clear();
            foreach (var pair in defaults) Defaults[pair.Key] = pair.Value;
        }

        public static Task FetchAsync(TimeSpan cacheExpiration) => Task.CompletedTask;

        /// <summary>Nothing was fetched, so nothing is activated.</summary>
        public static bool ActivateFetched() => false;

        public static ConfigValue GetValue(string key) =>
            new ConfigValue(Defaults.TryGetValue(key, out var value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : "");
    }
}
