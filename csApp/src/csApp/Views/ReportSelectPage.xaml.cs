/*
 * Gives each report button a handler that pushes a new instance of that report's page onto the
 * navigation stack. ReportSelectViewModel is the binding context. A page is created on every
 * click, so nothing carries over between visits. When the page is removed, it clears its binding
 * and sends a 注销 message with itself as sender, the same way AboutPage does.
 */
using System;
using DORVOLIO.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static csApp.Models.常量;

namespace csApp.Views
{
    /// <summary>Opens each report page.</summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportSelectPage : ContentPage
    {
        public ReportSelectPage()
        {
            InitializeComponent();
            // The view model gets this page's Navigation.
            BindingContext = new ReportSelectViewModel(Navigation);
        }

        /// <summary>
        /// Event handlers must return void, so these are async void; nothing here catches an
        /// exception from PushAsync.
        /// </summary>
        async void 日报表_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new ReportDayPage());
        async void 月报表_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new ReportMounthPage());
        async void 年报表_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new ReportYearPage());
        async void 欠款表_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new ReportArrearsPage());
        async void 资产负债表_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new ReportBalancesheetPage());
        async void 销售总表_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new ReportSummaryPage());
        async void 销售排行_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new ReportTopSalePage());
        async void 代金券_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new ReportVoucherPage());

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // A null parent means the page was removed, so the view model is released.
            if (Parent == null)
                DisposeBindingContext();
        }

        protected void DisposeBindingContext()
        {
            BindingContext = null;
            // The message key is the enum value's name from ToString, so a subscriber must use
            // that string with ReportSelectPage as the sender type.
            MessagingCenter.Send(this, MsgType.注销.ToString());
        }
    }
}
