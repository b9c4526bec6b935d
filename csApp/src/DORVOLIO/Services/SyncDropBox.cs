using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DORVOLIO.Models;
using DORVOLIO.Models.SyncDB;
using Dropbox;

namespace DORVOLIO.Services
{
    /// <summary>
    /// Keeps the photo folders (root/&lt;dsid&gt;/&lt;subfolder&gt;) in step with the same paths under
    /// the cloud folder (remoteRoot, e.g. "/APP"): what is missing there is uploaded, what is missing
    /// here is downloaded. Each file done is reported through SyncEventLog; with an fsql, each
    /// transfer is kept as a SyncRecord and each run as a SyncLog.
    /// </summary>
    public class SyncDropBox
    {
        public delegate void SyncLogHandler(SyncObject info);
        public event SyncLogHandler SyncEventLog;

        /// <summary>
        /// Syncs one subfolder, or every subfolder when 子目录 is empty. Given a file, only that file
        /// is uploaded (it replaces the cloud copy); given 单个文件, only that name is synced.
        /// isAndroid and 全部 are kept for the callers' shape.
        /// </summary>
        public void StartSyncDropBox(string root, string dsid, string 子目录, string remoteRoot, bool isAndroid, FileInfo file, IFreeSql fsql, string 单个文件 = null, bool 全部 = false)
        {
            同步(root, dsid.ToLower(), 子目录 ?? "", remoteRoot, file, fsql, 单个文件).GetAwaiter().GetResult();
        }

        async Task 同步(string root, string dsid, string 子目录, string remoteRoot, FileInfo file, IFreeSql fsql, string 单个文件)
        {
            string 本地根 = Path.Combine(root, dsid);
            var 子目录们 = 子目录 != "" ? new[] { 子目录 }
                : Directory.Exists(本地根) ? Directory.GetDirectories(本地根).Select(Path.GetFileName).ToArray() : new string[0];
            var 文件们 = new List<(string sub, string name)>();
            foreach (var sub in 子目录们)
            {
                var names = file != null ? new[] { file.Name }
                    : 单个文件 != null ? new[] { 单个文件 }
                    : Directory.GetFiles(Path.Combine(本地根, sub)).Select(Path.GetFileName).Union(DropboxFolder.List($"{remoteRoot}/{dsid}/{sub}"));
                文件们.AddRange(names.Select(n => (sub, n)));
            }

            var info = new SyncObject { department = 子目录, 总文件 = 文件们.Count };
            int 上传 = 0, 下载 = 0;
            foreach (var (sub, name) in 文件们)
            {
                string 本地 = Path.Combine(本地根, sub, name), 远端 = $"{remoteRoot}/{dsid}/{sub}/{name}";
                if (File.Exists(本地) && (file != null || !DropboxFolder.Exists(远端)))
                {
                    DropboxFolder.Upload(本地, 远端);
                    上传++;
                    await 记录(fsql, sub, name, 本地, 远端, "upload");
                }
                else if (!File.Exists(本地) && DropboxFolder.Download(远端, 本地))
                {
                    下载++;
                    await 记录(fsql, sub, name, 本地, 远端, "download");
                }
                info.已处理++;
                info.info = $"{info.已处理}/{info.总文件} {sub}/{name}";
                SyncEventLog?.Invoke(info);
            }
            if (fsql != null)
                await fsql.GetRepository<SyncLog>().InsertOrUpdateAsync(new SyncLog { id = Guid.NewGuid(), department = 子目录, date = DateTime.Now, remark = $"{dsid}/{子目录}: 上传 {上传}, 下载 {下载}" });
        }

        /// <summary>
        /// Makes sure one photo (单个文件, ".jpg" added when missing) is on this device, fetching it
        /// from the cloud when it is not. Returns 1 when the photo is here, 0 when it is not. file and
        /// 条码 are kept for the callers' shape.
        /// </summary>
        public async Task<int> StartSyncDropBoxOne(string root, string dsid, string 子目录, string remoteRoot, bool isAndroid, FileInfo file, IFreeSql fsql, string 单个文件, string 条码 = null)
        {
            if (string.IsNullOrEmpty(单个文件))
                return 0;
            dsid = dsid.ToLower();
            string name = 单个文件.EndsWith(".jpg") ? 单个文件 : 单个文件 + ".jpg";
            string 本地 = Path.Combine(root, dsid, 子目录, name), 远端 = $"{remoteRoot}/{dsid}/{子目录}/{name}";
            if (File.Exists(本地))
                return 1;
            if (!DropboxFolder.Download(远端, 本地))
                return 0;
            await 记录(fsql, 子目录, name, 本地, 远端, "download");
            return 1;
        }

        static async Task 记录(IFreeSql fsql, string sub, string name, string 本地, string 远端, string plan)
        {
            if (fsql != null)
                await fsql.GetRepository<SyncRecord>().InsertOrUpdateAsync(new SyncRecord
                {
                    id = Guid.NewGuid(), department = sub, name = name, path = 本地, fulldpname = 远端, plan = plan, syncDate = DateTime.Now
                });
        }
    }
}
