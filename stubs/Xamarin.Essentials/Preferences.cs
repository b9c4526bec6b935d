// Stand-in for Xamarin.Essentials Preferences and SecureStorage: a working key-value store, one JSON
// file each, in the folder named by STANDIN_PREFS (by default standin-essentials under the user's
// local application data folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly FileStore store = new FileStore("preferences.json");

        public static string Get(string key, string defaultValue) => store.Get(key) ?? defaultValue;

        public static bool Get(string key, bool defaultValue) => bool.TryParse(store.Get(key), out var value) ? value : defaultValue;

        public static void Set(string key, string value) => store.Set(key, value);

        public static void Set(string key, bool value) => store.Set(key, value.ToString());
    }

    public static class SecureStorage
    {
        private static readonly FileStore store = new FileStore("securestorage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(store.Get(key));

        public static Task SetAsync(string key, string value)
        {
            store.Set(key, value);
            return Task.CompletedTask;
        }
    }

    /// <summary>The file is read on each Get and written on each Set, so a changed folder takes effect at once.</summary>
    internal class FileStore
    {
        private readonly string _fileName;
        private readonly object _lock = new object();

        public FileStore(string fileName) => _fileName = fileName;

        private string FilePath => Path.Combine(Environment.GetEnvironmentVariable("STANDIN_PREFS")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "standin-essentials"), _fileName);

        private Dictionary<string, string> Load(string path) => File.Exists(path)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
            : new Dictionary<string, string>();

        public string Get(string key)
        {
            lock (_lock)
                return Load(FilePath).TryGetValue(key, out var value) ? value : null;
        }

        public void Set(string key, string value)
        {
            lock (_lock)
            {
                var path = FilePath;
                var values = Load(path);
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonSerializer.Serialize(values));
            }
        }
    }
}
