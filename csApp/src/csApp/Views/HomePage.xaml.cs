using DORVOLIO.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static csApp.Models.常量;

namespace csApp.Views
{
    /// <summary>
    /// The home screen (HomeViewModel): the buttons for the user's rights. It tells its view model
    /// when it appears and disappears, and opens UserProfilePage on the model's Login message.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        public HomePage()
        {
            InitializeComponent();
            var vm = new HomeViewModel(Navigation);
            BindingContext = vm;
            MessagingCenter.Subscribe<HomeViewModel>(this, MsgType.Login.ToString(), async (sender) =>
            {
                await Navigation.PushAsync(new UserProfilePage());
            }, vm);
            MessagingCenter.Subscribe<HomePage>(this, MsgType.注销.ToString(), (sender) =>
            {
                MessagingCenter.Unsubscribe<HomePage>(this, MsgType.注销.ToString());
                MessagingCenter.Unsubscribe<HomeViewModel>(this, MsgType.Login.ToString());
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Send(this, MsgType.OnAppearing.ToString());
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Send(this, MsgType.OnDisappearing.ToString());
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
