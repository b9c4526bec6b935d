/*
 * Attaches to a ListView and sends each tapped non-null item, cast to Products, as a
 * MessagingCenter message under the key "Hi", with the behavior as sender. Unlike the other tap
 * behavior, it records no navigation, so a subscriber cannot tell which list sent it.
 */
using DORVOLIO.Models;
using Xamarin.Forms;

namespace DORVOLIO.ViewModels
{
    public class SearchListViewItemTappedBehavior : Behavior<ListView>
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
                // The cast throws if the tapped item is not a Products.
                MessagingCenter.Send(this, "Hi", (Products)e.Item);
            }
        }
    }
}
