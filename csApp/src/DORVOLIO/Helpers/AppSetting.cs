/*
 * Holds the app's settings as bindable properties, most of which raise PropertyChanged through
 * Set. Create builds an instance bound to a file path and fills it by matching each line's name to
 * a public property through reflection. SaveSettingss writes every public property back to that
 * path. The COREIDS items notify on their own edits, while AppSetting itself notifies only when
 * the whole list is replaced.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace DORVOLIO.Helpers
{
    /// <summary>
    /// The app's settings, kept in config.ini as one "name=value" line each. Text is written as
    /// it is; numbers, switches and COREIDS are written as JSON.
    /// </summary>
    public class AppSetting : INotifyPropertyChanged
    {
        string path;
        string dsid, dsUser, dsPassword, ip, coreid;
        bool isLocalDB, autologin, useCache, loadAllProduct, autoDownloadPhoto, productsShowPhoto, printA4_2, printA4_3;
        /// <summary>
        /// Every new instance starts with three named, empty connections; a COREIDS line in the
        /// file replaces the whole list with its deserialized JSON.
        /// </summary>
        List<COREIDS> coreids = new List<COREIDS>
        {
            new COREIDS { Name = "连接1" }, new COREIDS { Name = "连接2" }, new COREIDS { Name = "连接3" }
        };

        /// <summary>0 until the settings were first filled.</summary>
        public int VER { get; set; }
        public string DSID { get => dsid; set => Set(ref dsid, value); }
        public string DSUser { get => dsUser; set => Set(ref dsUser, value); }
        public string DSPassword { get => dsPassword; set => Set(ref dsPassword, value); }
        public string IP { get => ip; set => Set(ref ip, value); }
        public string PORT { get; set; }
        public string COREID { get => coreid; set => Set(ref coreid, value); }
        public string UUID { get; set; }
        public bool IsLocalDB { get => isLocalDB; set => Set(ref isLocalDB, value); }
        public bool Autologin { get => autologin; set => Set(ref autologin, value); }
        public bool UseCache { get => useCache; set => Set(ref useCache, value); }
        public bool LoadAllProduct { get => loadAllProduct; set => Set(ref loadAllProduct, value); }
        public bool AutoDownloadPhoto { get => autoDownloadPhoto; set => Set(ref autoDownloadPhoto, value); }
        public bool ProductsShowPhoto { get => productsShowPhoto; set => Set(ref productsShowPhoto, value); }
        public bool PrintA4_2 { get => printA4_2; set => Set(ref printA4_2, value); }
        public bool PrintA4_3 { get => printA4_3; set => Set(ref printA4_3, value); }
        /// <summary>The spare connections that ConfigAdvPage lists.</summary>
        public List<COREIDS> COREIDS { get => coreids; set => Set(ref coreids, value); }

        /// <summary>
        /// Raises the event on every assignment, even when the value is unchanged; the event name
        /// is the calling property's name.
        /// </summary>
        void Set<T>(ref T field, T value, [CallerMemberName] string name = "")
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;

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
                // Lines with no '=' or starting with '=' are skipped, as are names that match no
                // property; GetProperty matches case-sensitively.
                var p = i > 0 ? typeof(AppSetting).GetProperty(line.Substring(0, i).Trim()) : null;
                if (p == null)
                    continue;
                // Only the first '=' splits the line, so "DSID=a=b" gives DSID the value "a=b";
                // the value is not trimmed.
                string v = line.Substring(i + 1);
                // "UseCache=true" is JSON and becomes the bool true; a value that is not valid
                // JSON for its type throws out of Create.
                p.SetValue(setting, p.PropertyType == typeof(string) ? v : JsonConvert.DeserializeObject(v, p.PropertyType));
            }
            return setting;
        }

        public void SaveSettingss()
        {
            // An instance made without Create has no path, so saving does nothing.
            if (path == null)
                return;
            // A null string is written as "DSID=" and reads back as "", not null.
            File.WriteAllLines(path, typeof(AppSetting).GetProperties().Select(p =>
                p.Name + "=" + (p.PropertyType == typeof(string) ? p.GetValue(this) : JsonConvert.SerializeObject(p.GetValue(this)))));
        }
    }

    /// <summary>A spare connection: a name and the COREID (database) it uses.</summary>
    public class COREIDS : INotifyPropertyChanged
    {
        string name, coreid;
        public string Name { get => name; set { name = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name))); } }
        public string COREID { get => coreid; set { coreid = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(COREID))); } }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
