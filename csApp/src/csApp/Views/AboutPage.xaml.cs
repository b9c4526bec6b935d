/*
 * Shows the about screen with a new AboutViewModel. Once the page leaves its parent, it clears the
 * binding and sends a 注销 message from itself.
 */
using DORVOLIO.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static csApp.Models.常量;

namespace csApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
            BindingContext = new AboutViewModel();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // A null parent means the page was removed, so the view model is released.
            if (Parent == null)
                DisposeBindingContext();
        }

        protected void DisposeBindingContext()
        {
            // Cleared before the message goes out, so subscribers see the page already unbound.
            BindingContext = null;
            MessagingCenter.Send(this, MsgType.注销.ToString());
        }
    }
}
