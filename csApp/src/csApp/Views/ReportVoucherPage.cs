/*
 * Shows a list bound to a ReportMounthViewModel and, when a row is tapped, pushes a ReportDayPage
 * built from that row's 日期. When the page loses its parent, it clears its binding context and
 * sends a 注销 message.
 */
using csApp.Models;
using DORVOLIO.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace csApp.Views
{
    public partial class ReportVoucherPage : ContentPage
    {
        public ReportVoucherPage()
        {
            InitializeComponent();
            BindingContext = new ReportMounthViewModel(null);
            控件();

        }

        private async Task 点击Item((object s, ItemTappedEventArgs e) item)
        {
            if (item.e.Item != null)
            {
                await Navigation.PushAsync(new ReportDayPage((item.e.Item as DORVOLIO.Models.ReportsMounthApp).日期));
            }
        }

        private void 控件()
        {
            // The handler packs sender and arguments into one tuple for 点击Item.
            listViewOrdersList.ItemTapped += async (s, e) => await 点击Item((s, e));
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // A null Parent means the page was detached, so cleanup runs only then.
            if (Parent == null)
            {
                DisposeBindingContext();
            }
        }

        protected void DisposeBindingContext()
        {
            BindingContext = null;
            MessagingCenter.Send(this, csApp.Models.常量.MsgType.注销.ToString());
        }
    }
}
