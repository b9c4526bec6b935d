/*
 * Shows a month report list bound to a ReportMounthViewModel, where tapping a row pushes a
 * ReportDayPage for that row's 日期. Once the page is detached from its parent, it drops its binding
 * and sends a message.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using csApp.Models;
using DORVOLIO.ViewModels;
namespace csApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportArrearsPage : ContentPage
    {
        public ReportArrearsPage()
        {
            InitializeComponent();           
            BindingContext = new ReportMounthViewModel(null);
            // This must run after InitializeComponent, which creates listViewOrdersList.
            控件();
        }
        void 控件()
        {
            listViewOrdersList.ItemTapped += async (s, e) =>
            {
                if (e.Item != null)
                {
                    // Each row is a DORVOLIO.Models.ReportsMounthApp; its 日期 opens that day's report.
                    await Navigation.PushAsync(new ReportDayPage(((DORVOLIO.Models.ReportsMounthApp)e.Item).日期));
                }
            };
        }
        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Parent is null once the page is detached, so teardown runs only then.
            if (Parent == null)
            {
                DisposeBindingContext();
            }
        }
        protected void DisposeBindingContext()
        {
            BindingContext = null;
            // Subscribers match on the text of 注销, with this page as sender.
            MessagingCenter.Send(this, 常量.MsgType.注销.ToString());
        }
    }
}
