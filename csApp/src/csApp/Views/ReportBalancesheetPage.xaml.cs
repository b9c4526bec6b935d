using DORVOLIO.Models;
using DORVOLIO.ViewModels;
using csApp.Models;
using System;

using Xamarin.Forms;

namespace csApp.Views
{
    public partial class ReportBalancesheetPage : ContentPage
    {
        public ReportBalancesheetPage()
        {
            InitializeComponent();
            BindingContext = new ReportMounthViewModel(null);
            控件();
        }

        void 控件()
        {
            // A row tap drives navigation only and leaves the row selected; the cast assumes every
            // item is a ReportsMounthApp, otherwise the lambda throws on 日期.
            listViewOrdersList.ItemTapped += async (s, e) =>
            {
                if (e.Item != null)
                {
                    await Navigation.PushAsync(new ReportDayPage((e.Item as ReportsMounthApp).日期));
                }
            };
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // A null Parent means the page was removed from navigation, so its view model is
            // released and 注销 is broadcast.
            if (Parent == null)
            {
                DisposeBindingContext();
            }
        }

        protected void DisposeBindingContext()
        {
            BindingContext = null;
            MessagingCenter.Send(this, 常量.MsgType.注销.ToString());
        }
    }
}
