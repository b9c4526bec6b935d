/*
 * Backs the configuration page, with commands for permission checks, connection settings, a
 * connection test and a full Dropbox cache refresh. 更新缓存 refuses to start while 公共.IsBusy is set;
 * otherwise it runs 初始化文件夹 and then syncDropBox. syncDropBox resets the progress and feeds sync
 * events to Logger, which turns them into 公共.Syncprogress and 公共.SyncInfo. Scanning a code
 * replaces the main COREID in the app settings.
 */
using DORVOLIO.Services;
using DORVOLIO.Models;
using csApp;
using csApp.Views;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DORVOLIO.ViewModels
{
    public class ConfigViewModel : BaseBarcodescanAndTakePhotoViewModel
    {

        public INavigation Navigation { get; set; }

        public ConfigViewModel(INavigation navigation )
        {
            Navigation = navigation;
            Title = "配置";


            OpenWebCommand = new Command(( ) =>
             Launcher.OpenAsync(new Uri("https://xamarin.com/platform"))
            );

            更新缓存Command = new Command(( ) =>
            {
                更新缓存();
            });

            检查权限Command = new Command(( ) =>
            {
                检查权限();
            });

            连接设置Command = new Command(( ) =>
            {
                连接设置();
            });

            测试连接Command = new Command(async ( ) =>
            {
                await 连接.测试连接Async(公共.appSetting.COREID, true);
            });

            // The address is read once, when the view model is built.
            ipaddress = "本机IP:" + DependencyService.Get<IIPAddressManager>().GetIPAddress();


        }

        public ICommand OpenWebCommand { get; }

        public ICommand 更新缓存Command { get; }
        public ICommand 检查权限Command { get; }
        public ICommand 连接设置Command { get; }
        public ICommand 测试连接Command { get; }


        public string ipaddress { get; set; }
        async private void 检查权限( )
        {
            await Navigation.PushAsync(new CheckPermissionPage());
        }


        async private void 连接设置( )
        {
            await Navigation.PushAsync(new ConfigAdvPage());
        }

        async private void syncDropBox( )
        {
            try
            {
                // While IsBusy is set, 更新缓存 refuses to start another run. Logger clears it at
                // progress 1, and so does the end of the run.
                公共.IsBusy = true;
                公共.Syncprogress = 0;
                SyncDropBox sync = new SyncDropBox();
                sync.SyncEventLog += Logger;
                // Unlike the per-client syncs, this one passes an empty subdirectory, no file and
                // a final true. Logger is attached before the sync starts.
                sync.StartSyncDropBox(公共.FolderPath, 公共.appSetting.DSID, "", "/APP",
                    Device.RuntimePlatform == Device.Android, null, Startup.serviceProvider.GetRequiredService<DORVOLIO.Services.GlobalValue>().fsql_dropbox,null,true);
                // The run has ended, also when it had no file to report.
                公共.IsBusy = false;
            }
            catch (Exception)
            {
                公共.IsBusy = false;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("请开启相应权限后返回重试本操作", null, "确定");
                await Navigation.PushAsync(new CheckPermissionPage());
            }

        }


        public void Logger(SyncObject info)
        {
            // Progress is updated only once a file has been processed. For example, 30 of 120
            // gives 0.25, and 120 of 120 gives exactly 1.
            if (info.已处理 > 0)
            {
                公共.Syncprogress = (double)info.已处理 / info.总文件;
            }
            公共.SyncInfo = info.info;
            if (公共.Syncprogress == 1)
            {
                公共.IsBusy = false;
            }
        }

        async private void 更新缓存( )
        {

            if (公共.IsBusy)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("上次同步进程还在进行中。", null, "确定");
                return;
            }
            App.初始化文件夹();
            syncDropBox();
        }

        private string _扫描结果;
        public override string 扫描结果
        {
            get { return _扫描结果; }
            set
            {
                if (SetProperty(ref _扫描结果, value))
                {
                    // The new value is written into the settings object only; it is not saved
                    // here.
                    公共.appSetting.COREID = _扫描结果;
                }
            }
        }

    }
}
