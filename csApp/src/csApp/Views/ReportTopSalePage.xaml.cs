/*
 * Shows a month report list bound to a ReportMounthViewModel and opens a ReportDayPage for the
 * tapped row's 日期. Once the page is detached from its parent, it clears its binding context and
 * sends a 注销 message.
 */
using System;
using DORVOLIO.ViewModels;
using csApp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using csApp.Views;
using csApp.Models;
using DORVOLIO.Models;
using FreeSql;
using DORVOLIO.Services;

namespace csApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportTopSalePage : ContentPage
    {
        public ReportTopSalePage()
        {
            InitializeComponent();
            BindingContext = new ReportMounthViewModel(null);

            控件();
        }

        private void 控件()
        {
            //订单列表选择
            listViewOrdersList.ItemTapped += async (sender, e) =>
            {
                if (e.Item == null) return;

                // Each tapped item is cast to ReportsMounthApp, so an item of another type would
                // throw here.
                await Navigation.PushAsync(new ReportDayPage(((ReportsMounthApp)e.Item).日期));
            };
        }

        /// <summary>
        /// 设置Parent的属性触发OnParentSet方法
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Parent becomes null when the page is removed, so cleanup runs only then.
            if (Parent == null)
            {
                DisposeBindingContext();
            }
        }

        /// <summary>
        /// 退出时调用实例销毁
        /// </summary>
        protected void DisposeBindingContext()
        {
            BindingContext = null;

            MessagingCenter.Send<ReportTopSalePage>(this, csApp.Models.常量.MsgType.注销.ToString());

        }
    }
}
