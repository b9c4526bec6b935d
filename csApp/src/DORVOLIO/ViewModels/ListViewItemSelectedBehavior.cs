/*
 * Broadcasts each non-null ListView selection as a Products message under the "Hi" key; detaching
 * unsubscribes, so the list no longer holds the handler.
 */
using DORVOLIO.Models;
using Xamarin.Forms;

namespace DORVOLIO.ViewModels
{
    public class ListViewItemSelectedBehavior : Behavior<ListView>
    {
        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.ItemSelected += OnListViewItemSelected;
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.ItemSelected -= OnListViewItemSelected;
        }

        void OnListViewItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                // The cast throws if the list's items are not Products.
                MessagingCenter.Send(this, "Hi", (Products)e.SelectedItem);
            }
        }
    }
}
