/*
 * Drives the user login and profile page. The constructor runs 初始化 at once; when an NFC record was
 * passed in, its colon-separated message supplies the user and password for 登录. Otherwise the
 * login command uses the saved DSUser and DSPassword, and on an already logged-in session it logs
 * out instead. Login state is copied into bindable properties and Authent is broadcast. The user's
 * photo is loaded locally or downloaded, and new photos are saved under the DSID user folder and
 * synced with SyncDropBox. The NFC write path runs Publish, then StartPublishing, then
 * OnTagDiscovered, which builds the record, and ends in OnMessagePublished.
 */
using DORVOLIO.Services;
using csApp;
using csApp.Models;
using csApp.Views;
using Microsoft.Extensions.DependencyInjection;
using Plugin.Media.Abstractions;
using Plugin.NFC;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using static csApp.Models.常量;

namespace DORVOLIO.ViewModels
{
    public class UserEntryViewModel : BaseBarcodescanAndTakePhotoViewModel
    {
        private UserProfileViewModel oneItem;
        private bool _登录框显示;
        private bool _已登录;
        private ImageSource _照片;
        private MediaFile _照片file;
        /// <summary>
        /// When non-null, 初始化 reads its Message as "tag:user:password" and logs in with it.
        /// </summary>
        private NFCNdefRecord record = null;
        /// <summary>
        /// Keeps the NFC handlers from being attached twice or detached when they were never
        /// attached.
        /// </summary>
        private bool isSubscribeEvents;
        public const string ALERT_TITLE = "NFC";
        /// <summary>
        /// Set by Publish and read by Current_OnTagDiscovered to choose the record format. It keeps
        /// the enum default until Publish runs.
        /// </summary>
        private NFCNdefTypeFormat _type;
        public const string MIME_TYPE = "application/es.rennono.core";
        private bool _NFCIsEnabled = false;
        public INavigation Navigation { get; set; }
        private string _登录Btn;
        public string 登录Btn { get => _登录Btn; set => SetProperty(ref _登录Btn, value); }
        public ICommand 登录Command { get; }
        public ICommand 拍照Command { get; }
        public ICommand NFC存卡Command { get; private set; }
        /// <summary>
        /// True only on WPF for a user with the Sale_Product_Customer permission.
        /// </summary>
        public bool 拍照Btn { get; private set; }

        public UserProfileViewModel OneItem
        {
            get => oneItem;
            set => SetProperty(ref oneItem, value);
        }

        public bool 登录框显示
        {
            get => _登录框显示;
            set => SetProperty(ref _登录框显示, value);
        }

        public bool 已登录
        {
            get => _已登录;
            set => SetProperty(ref _已登录, value);
        }

        public string 子目录 { get; } = "User";

        /// <summary>
        /// Reused for single-photo downloads in 调入图片, while saves create a new SyncDropBox each
        /// time.
        /// </summary>
        SyncDropBox syncDropBoxWithEvent = new SyncDropBox();
        public UserEntryViewModel(NFCNdefRecord _record, INavigation navigation)
        {
            Navigation = navigation;
            Title = "用户";
            record = _record;
            // 初始化 runs before the commands and subscriptions exist, and may start a login that
            // finishes later because 登录 is async void.
            初始化();
            // Passing nulls makes 登录 either log out an active session or log in with the saved
            // credentials.
            this.登录Command = new Command(() => 登录(null, null));
            NFC存卡Command = new Command(() => Button_Clicked_StartWriting_Custom());
            this.拍照Command = new Command(() =>
            {
                if (公共.用户权限.Sale_Product_Customer)
                {
                    // The photo lives at FolderPathDSID/User/{ID}.jpg, and whether it exists is
                    // passed to 拍照A.
                    var f = Path.Combine(公共.FolderPathDSID, 子目录, this.OneItem.User.ID.ToString() + ".jpg");
                    this.拍照A(File.Exists(f), 400, 50);
                }
            });
            拍照Btn = (Device.RuntimePlatform == Device.WPF) && 公共.用户权限.Sale_Product_Customer;

            MessagingCenter.Subscribe<UserProfilePage>(this, 常量.MsgType.OnAppearing.ToString(), (sender) =>
            {
                OnAppearing();
            });
            // On logout this instance drops both page subscriptions and its NFC handlers, so it
            // stops reacting to the page.
            MessagingCenter.Subscribe<UserProfilePage>(this, 常量.MsgType.注销.ToString(), (sender) =>
            {
                MessagingCenter.Unsubscribe<UserProfilePage>(this, 常量.MsgType.注销.ToString());
                MessagingCenter.Unsubscribe<UserProfilePage>(this, 常量.MsgType.OnAppearing.ToString());
                UnsubscribeEvents();
            });
        }

        private void OnAppearing()
        {
            // Reinitialises only if no profile has been built yet, while the NFC check runs on
            // every appearance.
            if (OneItem == null)
            {
                初始化();
            }
            nfc初始化();
        }

        private async void 登录(string username = null, string password = null)
        {
            // Skips the call while a login is already running, because IsRefreshing stays true
            // until the end.
            if (IsRefreshing) return;
            // With no username and an active session this only clears the flag and makes no server
            // call; this is the logout half of the toggle.
            if (username == null && 公共.用户权限.已登录)
            {
                公共.用户权限.已登录 = false;
            }
            else
            {
                this.登录Btn = "登录中...";
                IsRefreshing = true;
                // Takes element 0 of the pair and sets it as the POS connection string before
                // authenticating against it.
                var con = 连接.连接字符串2020(公共.appSetting.COREID)[0];

                全局Pos.SetConnectionString(con);
                await 全局Pos.用户登录(username ?? 公共.appSetting.DSUser, password ?? 公共.appSetting.DSPassword, con);
                if (公共.用户权限.已登录)
                {
                    // Folders are prepared before App.初始化 receives the connection string.
                    App.初始化文件夹();
                    App.初始化(con);
                }
                else
                {
                    App.震动();
                    await Application.Current.MainPage.DisplayAlert("ERROR", "登录不成功: " + 公共.用户权限.登录信息, "OK");
                }
            }
            // Authent is sent in every branch, logout and failed login included, so listeners
            // refresh on any outcome.
            MessagingCenter.Send(this, MsgType.Authent.ToString());

            // A logged-in user's button shows the employee name in capitals; 初始化 shows "注销"
            // instead.
            this.登录Btn = 公共.用户权限.已登录 ? 公共.用户权限.EmployeName.ToUpper() : "登录";
            this.登录框显示 = !公共.用户权限.已登录;
            this.已登录 = 公共.用户权限.已登录;
            OneItem = new UserProfileViewModel();
            调入图片();
            IsRefreshing = false;
        }

        private void 初始化()
        {
            if (record != null)
            {
                if (公共.用户权限.已登录)
                {
                    nfc初始化();
                    MessagingCenter.Send(this, MsgType.Authent.ToString());
                }
                // Expects at least three parts, matching the Mime payload written in
                // Current_OnTagDiscovered. For example "员工卡:u1:p1" gives user "u1" and password
                // "p1". Fewer parts throw IndexOutOfRangeException.
                var ss = record.Message.Split(":");
                公共.appSetting.DSUser = ss[1];
                // Not awaited, so the lines below first set state from the pre-login values, and
                // 登录 overwrites that state when it completes.
                登录(ss[1], ss[2]);
            }

            this.登录Btn = 公共.用户权限.已登录 ? "注销" : "登录";
            this.登录框显示 = !公共.用户权限.已登录;
            this.已登录 = 公共.用户权限.已登录;
            OneItem = new UserProfileViewModel();
            调入图片();
        }

        private void 调入图片()
        {
            // If the photo is on disk, PIC is set to the user ID at once. Otherwise that file
            // alone is downloaded on a background task, and PIC is set only when the sync returns
            // non-zero.
            if (File.Exists(Path.Combine(公共.FolderPath, 公共.appSetting.DSID, 子目录, OneItem.User.ID + ".jpg")))
            {
                OneItem.User.PIC = OneItem.User.ID;
            }
            else
            {
                Task.Run(async () =>
                {
                    string 单个文件 = OneItem.User.ID.ToString();
                    var ret = await syncDropBoxWithEvent.StartSyncDropBoxOne(公共.FolderPath, 公共.appSetting.DSID, 子目录, "/APP"
                        , Device.RuntimePlatform == Device.Android, null, Startup.serviceProvider.GetRequiredService<GlobalValue>().fsql_dropbox, 单个文件);
                    Console.WriteLine($"图片异步下载{ret}: {单个文件}");
                    if (ret != 0)
                    {
                        OneItem.User.PIC = OneItem.User.ID;
                    }
                });
            }
        }

        public override ImageSource 照片
        {
            get => _照片;
            set
            {
                // The value is stored first. A non-null image is then broadcast as 拍照结果, and on
                // WPF it is saved from the base class's 照片file2 and 照片Stream.
                SetProperty(ref _照片, value);
                if (照片 == null) return;
                MessagingCenter.Send(this, MsgType.拍照结果.ToString(), 照片);
                if (Device.RuntimePlatform == Device.WPF)
                {
                    保存并同步WPF(照片file2, 照片Stream);
                }
            }
        }
        public override MediaFile 照片file
        {
            get => _照片file;
            set
            {
                // Every assignment triggers a save, and a null file returns early inside 保存并同步.
                SetProperty(ref _照片file, value);
                保存并同步(照片file);
            }
        }

        public override async void 查看图片()
        {
            string f = Path.Combine(公共.FolderPathDSID, 子目录, OneItem.User.ID.ToString() + ".jpg");
            if (File.Exists(f))
            {
                // Copying the file into memory releases the file handle before navigating. The
                // factory returns a fresh stream on each call, so the image can be read again.
                var memoryStream = new MemoryStream();
                using (FileStream fileStream = new FileStream(f, FileMode.Open, FileAccess.Read))
                {
                    fileStream.CopyTo(memoryStream);
                }
                memoryStream.Position = 0;
                var s = ImageSource.FromStream(() => new MemoryStream(memoryStream.ToArray()));
                await Navigation.PushAsync(new PhotoDetailPage { BindingContext = s });
            }
        }

        /// <summary>
        /// Creates the user folder if needed and overwrites {ID}.jpg with the media stream. It then
        /// starts a DropBox sync of that file without waiting for it.
        /// </summary>
        private async void 保存并同步(MediaFile file)
        {
            if (file == null) return;
            if (!Directory.Exists(Path.Combine(公共.FolderPathDSID, 子目录)))
            {
                Directory.CreateDirectory(Path.Combine(公共.FolderPathDSID, 子目录));
            }
            using Stream s = file.GetStream();
            var photo = Path.Combine(公共.FolderPathDSID, 子目录, this.OneItem.User.ID.ToString() + ".jpg");
            using var fs = new FileStream(photo, FileMode.Create);
            await s.CopyToAsync(fs);
            // Closed explicitly so all bytes are on disk before FileInfo and the sync read the
            // file; the later using-dispose is then harmless.
            fs.Close();
            var fsql = Startup.serviceProvider.GetRequiredService<GlobalValue>().fsql_dropbox;
            FileInfo fi = new FileInfo(photo);
            new SyncDropBox().StartSyncDropBox(公共.FolderPath, 公共.appSetting.DSID, 子目录, "/APP"
                  , Device.RuntimePlatform == Device.Android, fi, fsql);
        }

        /// <summary>
        /// Same as 保存并同步, but copies from the supplied stream. The file argument is only checked
        /// for null, and the target name always comes from the user ID.
        /// </summary>
        private async void 保存并同步WPF(FileInfo file, Stream PhotoStream)
        {
            if (file == null) return;
            if (!Directory.Exists(Path.Combine(公共.FolderPathDSID, 子目录)))
            {
                Directory.CreateDirectory(Path.Combine(公共.FolderPathDSID, 子目录));
            }

            var photo = Path.Combine(公共.FolderPathDSID, 子目录, this.OneItem.User.ID.ToString() + ".jpg");
            var fs = new FileStream(photo, FileMode.Create);
            await PhotoStream.CopyToAsync(fs);
            fs.Close();

            var fsql = Startup.serviceProvider.GetRequiredService<GlobalValue>().fsql_dropbox;
            FileInfo fi = new FileInfo(photo);
            new SyncDropBox().StartSyncDropBox(公共.FolderPath, 公共.appSetting.DSID, 子目录, "/APP"
                  , Device.RuntimePlatform == Device.Android, fi, fsql);
        }

        #region nfc_write
        /// <summary>
        /// Falls back to the "NFC" title when none is given.
        /// </summary>
        private Task ShowAlert(string message, string title = null)
            => Application.Current.MainPage.DisplayAlert(string.IsNullOrWhiteSpace(title) ? ALERT_TITLE : title, message, "关闭");
        public bool NFCIsEnabled { get => _NFCIsEnabled; set => SetProperty(ref _NFCIsEnabled, value); }
        private async void nfc初始化()
        {
            // Ends true when NFC is supported and available, even if it is switched off (that case
            // only shows an alert). Ends false when NFC is unsupported or unavailable.
            this.NFCIsEnabled = false;
            if (CrossNFC.IsSupported)
            {
                if (!CrossNFC.Current.IsAvailable) return;

                if (!CrossNFC.Current.IsEnabled)
                {
                    await ShowAlert("NFC is disabled");
                }
                this.NFCIsEnabled = true;
            }
        }

        private void SubscribeEvents()
        {
            if (!CrossNFC.IsSupported || isSubscribeEvents)
                return;

            // Both handlers are attached together and the flag is set afterwards, so
            // UnsubscribeEvents removes exactly what was added.
            CrossNFC.Current.OnMessagePublished += Current_OnMessagePublished;
            CrossNFC.Current.OnTagDiscovered += Current_OnTagDiscovered;
            isSubscribeEvents = true;
        }

        private void UnsubscribeEvents()
        {
            if (!CrossNFC.IsSupported || !isSubscribeEvents)
                return;

            CrossNFC.Current.OnMessagePublished -= Current_OnMessagePublished;
            CrossNFC.Current.OnTagDiscovered -= Current_OnTagDiscovered;
            // If listening then stop before unsubscribing
            CrossNFC.Current.StopListening();

            isSubscribeEvents = false;
        }

        // Publish
        private async void Current_OnMessagePublished(ITagInfo tagInfo)
        {
            try
            {
                // When a tag is detected, we can only write message to it.
                CrossNFC.Current.StopPublishing();

                // An empty tag means a clear or format write finished. Otherwise the record was
                // written, so listening stops and the handlers are detached.
                if (tagInfo.IsEmpty)
                {
                    await ShowAlert("格式化新卡完成");
                }
                else
                {
                    await ShowAlert($"写入信息完成");

                    // Unsubscribe to events
                    UnsubscribeEvents();
                    CrossNFC.Current.StopListening();
                }
            }
            catch (Exception ex)
            {
                await ShowAlert(ex.Message);
            }
        }

        private async void Current_OnTagDiscovered(ITagInfo tagInfo, bool format)
        {
            // Checks write support first, because a tag can be discovered on devices that cannot
            // write it.
            if (!CrossNFC.Current.IsWritingTagSupported)
            {
                await ShowAlert("本设备不支持写卡");
                return;
            }

            try
            {
                NFCNdefRecord record = null;
                switch (_type)
                {
                    case NFCNdefTypeFormat.WellKnown:
                        record = new NFCNdefRecord
                        {
                            TypeFormat = NFCNdefTypeFormat.WellKnown,
                            MimeType = MIME_TYPE, // 标识我的应用
                            Payload = NFCUtils.EncodeToByteArray("员工卡")
                        };
                        break;
                    case NFCNdefTypeFormat.Uri:
                        record = new NFCNdefRecord
                        {
                            TypeFormat = NFCNdefTypeFormat.Uri,
                            Payload = NFCUtils.EncodeToByteArray("https://github.com/franckbour/Plugin.NFC")
                        };
                        break;
                    // This is the format the NFC button uses; its "员工卡:user:password" payload is
                    // what 初始化 parses when the card is read.
                    case NFCNdefTypeFormat.Mime:
                        record = new NFCNdefRecord
                        {
                            TypeFormat = NFCNdefTypeFormat.Mime,
                            MimeType = MIME_TYPE, // 标识我的应用
                            Payload = NFCUtils.EncodeToByteArray("员工卡" + ":" + 公共.appSetting.DSUser + ":" + 公共.appSetting.DSPassword)
                        };
                        break;
                    default:
                        break;
                }

                // A clear operation needs no record, but a write does; the thrown message is shown
                // by the catch below.
                if (!format && record == null)
                    throw new Exception("记录不能为空.");

                tagInfo.Records = new[] { record };
                // format selects ClearMessage, which leads back to the IsEmpty branch of
                // Current_OnMessagePublished, while a write goes through PublishMessage.
                if (format)
                    CrossNFC.Current.ClearMessage(tagInfo);
                else
                    CrossNFC.Current.PublishMessage(tagInfo);
            }
            catch (Exception ex)
            {
                await ShowAlert(ex.Message);
            }
        }

        private void Button_Clicked_StartWriting_Custom()
        {
            // The NFC button always writes the Mime credential record.
            Publish(NFCNdefTypeFormat.Mime);
        }

        // Publish
        private async void Publish(NFCNdefTypeFormat? type = null)
        {
            if (!CrossNFC.IsSupported)
                return;

            try
            {
                // Handlers are attached before publishing starts so the tag event is not missed;
                // the guard makes repeated clicks harmless.
                SubscribeEvents();

                if (type.HasValue)
                    _type = type.Value;
                // Passes true, asking the plugin to clear the tag, only when no type was given,
                // which is the format path.
                CrossNFC.Current.StartPublishing(!type.HasValue);
            }
            catch (Exception ex)
            {
                await ShowAlert(ex.Message);
            }
        }
        #endregion
    }
}
