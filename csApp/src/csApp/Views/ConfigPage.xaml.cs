using DORVOLIO.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static csApp.Models.常量;

namespace csApp.Views
{
    /// <summary>Settings (ConfigViewModel): connection, permissions and the photo cache.</summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigPage : ContentPage
    {
        public ConfigPage()
        {
            InitializeComponent();
            BindingContext = new ConfigViewModel(Navigation);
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
            BindingContext = null;
            MessagingCenter.Send(this, MsgType.注销.ToString());
        }
    }
}
