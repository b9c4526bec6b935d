/*
 * A Xamarin.Forms page that binds a UserEntryViewModel, built with an optional NFC record, and
 * shows each photo image the view model sends through MessagingCenter. When the page loses its
 * parent, it clears its binding context and sends itself a 注销 message, whose handler removes both
 * subscriptions.
 */
using static csApp.Models.常量;
using csApp.Views;
using DORVOLIO.Models;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DORVOLIO;
using DORVOLIO.ViewModels;
using Plugin.NFC;

namespace csApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserProfilePage : ContentPage, INotifyPropertyChanged
    {
        public UserProfilePage()
        {
            InitializeComponent();
            // No NFC record is given here; otherwise this matches the record constructor.
            BindingContext = new UserEntryViewModel(null, Navigation);
            订阅图片();
        }

        public UserProfilePage(NFCNdefRecord _record)
        {
            InitializeComponent();
            BindingContext = new UserEntryViewModel(_record, Navigation);
            // Called after InitializeComponent because the photo handler writes to PhotoImage.
            订阅图片();
        }
        void 订阅图片()
        {
            MessagingCenter.Subscribe<UserEntryViewModel, ImageSource>(this, MsgType.拍照结果.ToString(), (sender, arg) =>
            {
                PhotoImage.Source = arg;
            });
            MessagingCenter.Subscribe<UserProfilePage>(this, MsgType.注销.ToString(), (sender) =>
            {
                MessagingCenter.Unsubscribe<UserProfilePage>(this, MsgType.注销.ToString());
                MessagingCenter.Unsubscribe<UserEntryViewModel, ImageSource>(this, MsgType.拍照结果.ToString());
            });
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Sends OnAppearing with this page as sender, so listeners can react each time it
            // shows.
            MessagingCenter.Send(this, MsgType.OnAppearing.ToString());
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // A null Parent means the page was removed, so it cleans up.
            if (Parent == null)
            {
                //doesnt have a parent anymore
                DisposeBindingContext();
            }
        }

        protected void DisposeBindingContext()
        {
            //set this page's binding context to null
            BindingContext = null;
            // Sent after BindingContext is cleared; its handler drops both subscriptions.
            MessagingCenter.Send(this, MsgType.注销.ToString());
        }

    }
}
