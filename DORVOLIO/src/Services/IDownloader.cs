/*
 * Contract for downloading a file from a URL into a folder, with OnFileDownloaded carrying
 * DownloadEventArgs to report the download.
 */
using System;

namespace DORVOLIO.Services
{
    public interface IDownloader
    {
        void DownloadFile(string url, string folder);

        event EventHandler<DownloadEventArgs> OnFileDownloaded;
    }
}
