/*
 * Shows monthly report rows bound to a ReportMounthViewModel and opens a ReportDayPage for the
 * tapped row's 日期. Once the page is detached from its parent, it clears its binding context and
 * sends MsgType.注销 through MessagingCenter.
 */
using DORVOLIO.Models;
using DORVOLIO.ViewModels;
using csApp.Models;
using static csApp.Models.常量;
using System;
using Xamarin.Forms;
using static csApp.Models.常量.MsgType;

namespace csApp.Views
{
    public partial class ReportSummaryPage : ContentPage
    {
        public ReportSummaryPage()
        {
            InitializeComponent();
            BindingContext = new ReportMounthViewModel(null);
            // Handlers are attached here, after InitializeComponent has created
            // listViewOrdersList.
            控件();
        }

        private void 控件()
        {
            listViewOrdersList.ItemTapped += async (s, e) =>
            {
                if (e.Item != null)
                {
                    // The cast assumes every list item is a ReportsMounthApp; its 日期 picks the day
                    // report to open.
                    await Navigation.PushAsync(new ReportDayPage(((ReportsMounthApp)e.Item).日期));
                }
            };
        }
        protected override void OnParentSet()
        {
            base.OnParentSet();
            // A null Parent means the page has been detached, so teardown runs only then and not
            // when it is first attached.
            if (Parent == null)
                DisposeBindingContext();
        }
        protected void DisposeBindingContext()
        {
            BindingContext = null;
            MessagingCenter.Send(this, MsgType.注销.ToString());
        }
    }
}
