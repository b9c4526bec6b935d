/*
 * Shows a monthly report through a ReportMounthViewModel and opens the day report for a tapped
 * row; once detached from its parent, the page drops its binding context and sends a
 * MessagingCenter message named by MsgType.注销.
 */
using System;
using DORVOLIO.Models;
using DORVOLIO.ViewModels;
using csApp.Models;
using static csApp.Models.常量;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace csApp.Views
{
    public partial class ReportMounthPage
    {
        /// <summary>
        /// A call with no arguments binds to this constructor rather than the optional-parameter
        /// one, and both give the view model a null date.
        /// </summary>
        public ReportMounthPage()
        {
            InitializeComponent();
            BindingContext = new ReportMounthViewModel(null);
            控件();
        }
        public ReportMounthPage(string 指定日期 = null)
        {
            InitializeComponent();
            BindingContext = new ReportMounthViewModel(指定日期);
            控件();
        }
        private void 控件()
        {
            // The cast expects each tapped item to be a ReportsMounthApp.
            listViewOrdersList.ItemTapped += async (s, e) =>
            {
                if (e.Item != null)
                {
                    //跳转
                    //跳转页面并传参数
                    await Navigation.PushAsync(new ReportDayPage(((ReportsMounthApp)e.Item).日期));
                }
            };
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // A null Parent means the page was removed from its container.
            if (Parent == null)
            {
                DisposeBindingContext();
            }
        }
        protected void DisposeBindingContext()
        {
            BindingContext = null;
            //注销
            MessagingCenter.Send(this, MsgType.注销.ToString());
        }


    }
}
