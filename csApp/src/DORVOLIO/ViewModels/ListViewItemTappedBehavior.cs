/*
 * Attaches to a ListView and turns each tap on a non-null item into a MessagingCenter message
 * keyed by MsgType.ItemTapped. The message carries the item as Products, and the behavior itself
 * is the sender, so a subscriber can read its Navigation to tell which page's list was tapped.
 */
using DORVOLIO.Models;
using Xamarin.Forms;
using csApp.Models;
using static csApp.Models.常量;

namespace DORVOLIO.ViewModels
{
    public class ListViewItemTappedBehavior : Behavior<ListView>
    {
        /// <summary>The list's navigation, so that only its own page's stack acts on a tap.</summary>
        public INavigation Navigation { get; private set; }

        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            // Read once, when attaching.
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
                // The cast throws if the tapped item is not a Products.
                MessagingCenter.Send(this, MsgType.ItemTapped.ToString(), (Products)e.Item);
            }
        }
    }
}
