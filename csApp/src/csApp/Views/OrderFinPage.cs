/*
 * Page that binds a view model built from the given order and this page's Navigation, then drops
 * that binding and broadcasts a message once the page leaves its parent.
 */
using csApp.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DORVOLIO.ViewModels;
using DORVOLIO.Models;

namespace csApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderFinPage : ContentPage
    {
        public OrderFinPage(Order contextOrder)
        {
            InitializeComponent();
            BindingContext = new OrderFinViewModel(contextOrder, Navigation);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Parent becomes null only on detach, so cleanup skips the initial attach.
            if (Parent is null)
            {
                this.DisposeBindingContext();
            }
        }

        protected void DisposeBindingContext()
        {
            this.BindingContext = null;
            // This page is the sender, so subscribers can react to this page's teardown.
            MessagingCenter.Send(this, 常量.MsgType.注销.ToString());
        }

    }
}
