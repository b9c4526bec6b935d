using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace DORVOLIO.Helpers
{
    /// <summary>
    /// The app's settings, kept in config.ini as one "name=value" line each. Text is written as
    /// it is; numbers, switches and COREIDS are written as JSON.
    /// </summary>
    public class AppSetting
    {
        string path;

        /// <summary>0 until the settings were first filled.</summary>
        public int VER { get; set; }
        public string DSID { get; set; }
        public string DSUser { get; set; }
        public string DSPassword { get; set; }
        public string IP { get; set; }
        public string PORT { get; set; }
        public string COREID { get; set; }
        public string UUID { get; set; }
        public bool IsLocalDB { get; set; }
        public bool Autologin { get; set; }
        public bool UseCache { get; set; }
        public bool LoadAllProduct { get; set; }
        public bool AutoDownloadPhoto { get; set; }
        public bool ProductsShowPhoto { get; set; }
        public bool PrintA4_2 { get; set; }
        public bool PrintA4_3 { get; set; }
        /// <summary>The spare connections that ConfigAdvPage lists.</summary>
        public List<COREIDS> COREIDS { get; set; } = new List<COREIDS>
        {
            new COREIDS { Name = "连接1" }, new COREIDS { Name = "连接2" }, new COREIDS { Name = "连接3" }
        };

        /// <summary>
        /// Reads the settings from the file at path; with 重置, or without the file, they start
        /// empty. SaveSettingss writes them back to the same file.
        /// </summary>
        public static AppSetting Create(string path, bool 重置)
        {
            var setting = new AppSetting { path = path };
            if (重置 || !File.Exists(path))
                return setting;
            foreach (var line in File.ReadAllLines(path))
            {
                int i = line.IndexOf('=');
                var p = i > 0 ? typeof(AppSetting).GetProperty(line.Substring(0, i).Trim()) : null;
                if (p == null)
                    continue;
                string v = line.Substring(i + 1);
                p.SetValue(setting, p.PropertyType == typeof(string) ? v : JsonConvert.DeserializeObject(v, p.PropertyType));
            }
            return setting;
        }

        public void SaveSettingss()
        {
            if (path == null)
                return;
            File.WriteAllLines(path, typeof(AppSetting).GetProperties().Select(p =>
                p.Name + "=" + (p.PropertyType == typeof(string) ? p.GetValue(this) : JsonConvert.SerializeObject(p.GetValue(this)))));
        }
    }

    /// <summary>A spare connection: a name and the COREID (database) it uses.</summary>
    public class COREIDS
    {
        public string Name { get; set; }
        public string COREID { get; set; }
    }
}
