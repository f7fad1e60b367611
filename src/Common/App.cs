namespace Foundry.IntegrationGateway.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text.Json;

    /// <summary>
    /// Base of the settings classes, read from appsettings.json.
    /// </summary>
    public abstract class AppSettings
    {
    }

    /// <summary>
    /// Settings singleton, read once from appsettings.json beside the program.
    /// </summary>
    public static class App<T> where T : AppSettings
    {
        private static readonly Lazy<T> _instance = new Lazy<T>(() => JsonSerializer.Deserialize<T>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json")),
            new JsonSerializerOptions { IncludeFields = true }));

        /// <summary>
        /// Gets the settings.
        /// </summary>
        public static T Instance => _instance.Value;
    }

    /// <summary>
    /// Extensions of the tag dictionary.
    /// </summary>
    public static class TagExtensions
    {
        /// <summary>
        /// Sets an entry and returns the same dictionary.
        /// </summary>
        public static IDictionary<string, object> AppendToDict(this IDictionary<string, object> tags, string key, object value)
        {
            tags[key] = value;
            return tags;
        }
    }
}
