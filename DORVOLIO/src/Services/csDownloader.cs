/*
 * Fetches a URL's bytes and writes them into the given folder under the URL's last path segment.
 * It reports the outcome through OnFileDownloaded on success and on failure alike.
 */
using System;
using System.IO;
using System.Net.Http;

namespace DORVOLIO.Services
{
    public class DownloadEventArgs : EventArgs
    {
        public bool FileSaved { get; set; }
        public string FilePath { get; set; }
    }

    /// <summary>
    /// Downloads a URL into a folder under the URL's file name.
    /// </summary>
    public class csDownloader : IDownloader
    {
        static readonly HttpClient http = new HttpClient();

        public event EventHandler<DownloadEventArgs> OnFileDownloaded;

        public void DownloadFile(string url, string folder)
        {
            // The query is dropped: a URL ending in /img/5.jpg?v=2 saves as 5.jpg. This runs
            // before the try, so a malformed URL throws and raises no event.
            string 文件 = Path.Combine(folder, Path.GetFileName(new Uri(url).LocalPath));
            try
            {
                File.WriteAllBytes(文件, http.GetByteArrayAsync(url).GetAwaiter().GetResult());
                OnFileDownloaded?.Invoke(this, new DownloadEventArgs { FileSaved = true, FilePath = 文件 });
            }
            catch (Exception ex)
            {
                调试.输出.Log("下载错误 : " + ex.Message);
                // On failure the event still carries the intended path, with FileSaved false.
                OnFileDownloaded?.Invoke(this, new DownloadEventArgs { FileSaved = false, FilePath = 文件 });
            }
        }
    }
}
