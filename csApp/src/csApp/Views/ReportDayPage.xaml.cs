/*
 * Shows a day report by binding the page to a ReportDayViewModel built from an optional date
 * string, opens an OrderPage when an order row is tapped, and, once the page leaves the navigation
 * stack, drops the view model and broadcasts a MessagingCenter message.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DORVOLIO.Models;
using DORVOLIO.ViewModels;

namespace csApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportDayPage : ContentPage
    {
        public ReportDayPage()
        {
            InitializeComponent();
            BindingContext = new ReportDayViewModel(null);
            控件();
        }
        /// <summary>
        /// A call with no argument resolves to the parameterless constructor, because C# prefers it
        /// over one whose only parameter is optional; both end up passing null.
        /// </summary>
        public ReportDayPage(string 指定日期 = null)
        {
            InitializeComponent();
            BindingContext = new ReportDayViewModel(指定日期);
            控件();
        }

        void 控件()
        {

            listViewOrdersList.ItemTapped += async (s, e) =>
            {
                var item = e.Item;


                // A tap that carries no item opens nothing.
                if (item == null)
                    return;
                else
                    await Navigation.PushAsync(new OrderPage(item as Order));

            };
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // Parent will only be 'null' when this page is being popped off of the navigation stack
            if (Parent == null)
            {
                DisposeBindingContext();
            }
        }

        protected void DisposeBindingContext()
        {
            BindingContext = null;
            // Subscribers listening for this message string receive this page as sender, after its
            // view model has already been detached.
            MessagingCenter.Send<ReportDayPage>(this, csApp.Models.常量.MsgType.注销.ToString());
        }
    }
}
