/*
 * Edits one backup connection entry, using the scan result as the text being edited. 测试连接Command
 * stores the server's reply in res and saves the settings when the reply is not null. 使用连接 keeps
 * the text in the entry only, while 默认连接 also makes it the app's main connection.
 */
using DORVOLIO.Helpers;
using csApp;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace DORVOLIO.ViewModels
{
    public class ConfigAdvCoreIDViewModel : BaseBarcodescanAndTakePhotoViewModel
    {

        public INavigation Navigation { get; set; }
        private COREIDS coreid;
        private bool isTestOK;
        private string[] res;
        public COREIDS COREID
        {
            get { return coreid; }
            set { SetProperty(ref coreid, value); }
        }
        public bool IsTestOK
        {
            get { return isTestOK; }
            set { SetProperty(ref isTestOK, value); }
        }
        public ConfigAdvCoreIDViewModel(INavigation navigation, COREIDS coreid)
        {
            Navigation = navigation;
            Title = "备用连接设置";

            COREID = coreid;


            // The editable text starts as the entry's current value.
            扫描结果 = this.COREID.COREID;


            使用连接Command = new Command(( ) =>
            {
                使用连接();
            });

            默认连接Command = new Command(( ) =>
            {
                默认连接();
            });

            测试连接Command = new Command(async ( ) =>
            {

                res = await 连接.测试连接Async(扫描结果, true);

                IsTestOK = res != null;
                if (res != null)
                {
                    公共.appSetting.SaveSettingss();
                }
            });
        }

        public ICommand 测试连接Command { get; }
        public ICommand 使用连接Command { get; }
        public ICommand 默认连接Command { get; }
        /// <summary>
        /// 使用当前连接
        /// </summary>
        private void 使用连接( )
        {
            COREID.COREID = 扫描结果;
            公共.appSetting.SaveSettingss();
            Navigation.PopAsync();
        }
        /// <summary>
        /// 当前连接作为默认连接
        /// </summary>
        private void 默认连接( )
        {
            COREID.COREID = 扫描结果;
            公共.appSetting.COREID = COREID.COREID;
            // res comes from the last test: res[1] becomes the DSID and res[0] the name, so this
            // needs a successful test first.
            公共.appSetting.DSID = res[1];
            string DSNAME = res[0];
            // 初始化文件夹 runs after DSID has changed and before 初始化 receives the new name. The login
            // flag is cleared before Authent is sent.
            App.初始化文件夹();
            App.初始化(DSNAME);

            公共.appSetting.SaveSettingss();
            公共.用户权限.已登录 = false;
            //原生连接使用fsql.Insert<>().. ExecuteNonQueryAsync() 异步会报错，所以提前初始化数据库
            MessagingCenter.Send(this, csApp.Models.常量.MsgType.Authent.ToString());
            Navigation.PopAsync();

        }
    }
}
