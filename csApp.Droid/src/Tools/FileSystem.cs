/*
 * Supplies Android storage paths, writes a count file, opens the settings screen and has no file
 * dialog. Both path methods check whether external storage is mounted read-write and fall back to
 * the app's own Personal folder otherwise. SaveCount builds on ExternalStorageDirectory, so its
 * file lands wherever that check sends it.
 */
using System;
using System.IO;
using Android.OS;
using Android.App;
using Android.Content;
using Android.Provider;

[assembly: Xamarin.Forms.Dependency(typeof(csApp.Droid.Tools.FileSystem))]
namespace csApp.Droid.Tools
{
    class FileSystem : ITools
    {

        public string ExternalStorageDirectory()
        {
            // External storage's absolute path is returned only while it is mounted read-write;
            // otherwise the app's own files folder.
            if (Android.OS.Environment.MediaMounted.Equals(Android.OS.Environment.ExternalStorageState))
            {

                return Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            }

            else
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        }
        public string DirectoryDocuments()
        {
            if (Android.OS.Environment.MediaMounted.Equals(Android.OS.Environment.ExternalStorageState))
            {

                // With external storage mounted, the MyDocuments special folder is returned
                // instead of the external root.
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            }

            else
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        }

        public string SaveCount(string msg)
        {

            // The file name is fixed, so every call targets the same file.
            var path = System.IO.Path.Combine(ExternalStorageDirectory(), "count.txt");
            // CreateText overwrites any existing file, so only the latest message is kept;
            // disposing the writer flushes it before the path is returned.
            using (StreamWriter outputFile = File.CreateText(path))
            {
                outputFile.WriteLine(msg);
            }
            return path;
        }

        public void OpenSettings()
        {
            // Opens the system's application settings screen.
            Intent intent = new Intent(Android.Provider.Settings.ActionApplicationSettings);
            // NewTask is required because the activity is started from the application context,
            // not from an activity.
            intent.AddFlags(ActivityFlags.NewTask);
            intent.AddFlags(ActivityFlags.MultipleTask);

            Android.App.Application.Context.StartActivity(intent);
        }

        /// <summary>Android has no file dialog; the gallery is used instead.</summary>
        public string openFileDialog() => null;

	}
}
