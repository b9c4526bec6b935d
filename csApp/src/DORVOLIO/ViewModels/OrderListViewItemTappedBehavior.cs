/*
 * Forwards each tap on a ListView row as an ItemTapped message carrying the tapped OrderDetails.
 * The behavior itself is the sender, so a subscriber can read its Navigation and ignore taps from
 * another stack's list. Attaching hooks ItemTapped and detaching unhooks it.
 */
using DORVOLIO.Models;
using csApp.Models;
using Xamarin.Forms;
using MsgType = csApp.Models.常量.MsgType;

namespace DORVOLIO.ViewModels
{
    public class OrderListViewItemTappedBehavior : Behavior<ListView>
    {
        /// <summary>The list's navigation, so that only its own page's stack acts on a tap.</summary>
        public INavigation Navigation { get; private set; }

        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            // Read once at attach; OrderViewModel compares it with its own Navigation.
            Navigation = bindable.Navigation;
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
