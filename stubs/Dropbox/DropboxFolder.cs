// Stand-in for the photo cloud (a Dropbox account, not served here): a folder on this machine
// plays the remote account. Its path is STANDIN_DROPBOX, or <temp>/dropbox when that is unset.
// Remote paths are written as in the cloud ("/APP/demo/Product/1.jpg").
using System;
using System.IO;
using System.Linq;

namespace Dropbox
{
    public static class DropboxFolder
    {
        public static string Root =>
            Environment.GetEnvironmentVariable("STANDIN_DROPBOX") is string s && s != "" ? s : Path.Combine(Path.GetTempPath(), "dropbox");

        static string Local(string remotePath) => Path.Combine(Root, remotePath.TrimStart('/'));

        /// <summary>The names of the files in a remote folder; none when it does not exist.</summary>
        public static string[] List(string remoteDir)
        {
            var dir = Local(remoteDir);
            return Directory.Exists(dir) ? Directory.GetFiles(dir).Select(Path.GetFileName).ToArray() : new string[0];
        }

        public static bool Exists(string remotePath) => File.Exists(Local(remotePath));

        public static void Upload(string localFile, string remotePath)
        {
            var target = Local(remotePath);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(localFile, target, true);
        }

        /// <summary>Copies the remote file to localFile; false when there is no such file.</summary>
        public static bool Download(string remotePath, string localFile)
        {
            if (!Exists(remotePath))
                return false;
            Directory.CreateDirectory(Path.GetDirectoryName(localFile));
            File.Copy(Local(remotePath), localFile, true);
            return true;
        }
    }
}
