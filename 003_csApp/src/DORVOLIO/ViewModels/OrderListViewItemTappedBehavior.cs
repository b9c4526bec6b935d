using DORVOLIO.Models;
using csApp.Models;
using Xamarin.Forms;
using MsgType = csApp.Models.常量.MsgType;

namespace DORVOLIO.ViewModels
{
    public class OrderListViewItemTappedBehavior : Behavior<ListView>
    {
        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.ItemTapped += OnListViewItemTapped;
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.ItemTapped -= OnListViewItemTapped;
        }

        private void OnListViewItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item != null)
            {
                MessagingCenter.Send(this, MsgType.ItemTapped.ToString(), (OrderDetails)e.Item);
            }
        }
    }
}
