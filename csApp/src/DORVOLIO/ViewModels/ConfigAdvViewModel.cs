/*
 * Backs the connection settings page: a scanned value replaces the shared COREID in 公共.appSetting,
 * and the test command checks the connection using that setting.
 */
using csApp;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace DORVOLIO.ViewModels
{
    public class ConfigAdvViewModel : BaseBarcodescanAndTakePhotoViewModel
    {

        public INavigation Navigation { get; set; }

        public ConfigAdvViewModel(INavigation navigation )
        {
            Navigation = navigation;
            Title = "连接设置";
            测试连接Command = new Command(async ( ) =>
            {
                // COREID is read each time the command runs, not when the command is built, so a
                // scan made later is the ID that gets tested.
                await 连接.测试连接Async(公共.appSetting.COREID, true);
            });
        }

        public ICommand 测试连接Command { get; }


        private string _扫描结果;
        public override string 扫描结果
        {
            get { return _扫描结果; }
            set
            {

                // A changed scan becomes the live COREID at once, before any test.
                if (SetProperty(ref _扫描结果, value))
                {
                    公共.appSetting.COREID = _扫描结果;
                }
                // Broadcast even when the value is unchanged.
                MessagingCenter.Send(this, csApp.Models.常量.MsgType.扫描结果.ToString(), _扫描结果);
            }
        }

    }
}
