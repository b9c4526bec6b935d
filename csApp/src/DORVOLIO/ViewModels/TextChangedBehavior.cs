/*
 * Adds a TextChanged handler to a SearchBar when attached and removes it on detaching, so the
 * handler does not outlive the attachment; the handler takes no action on a change.
 */
using Xamarin.Forms;

namespace DORVOLIO.ViewModels
{
    public class TextChangedBehavior : Behavior<SearchBar>
    {
        protected override void OnAttachedTo(SearchBar bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += Bindable_TextChanged;
        }

        protected override void OnDetachingFrom(SearchBar bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= Bindable_TextChanged;
        }

        private void Bindable_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
    }
}
