/*
 * Xamarin.Forms page that builds a ClientsViewModel from an optional client ID (null without one)
 * and its Navigation, then clears that binding and broadcasts a message once removed from its
 * parent.
 */
namespace csApp.Views {
    using System;
    using DORVOLIO.ViewModels;
    using csApp.Models;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientsPage : ContentPage {
        public ClientsPage() {
            InitializeComponent();
            this.BindingContext = new ClientsViewModel(null, Navigation);
        }

        public ClientsPage(String 客户ID) {
            InitializeComponent();
            this.BindingContext = new ClientsViewModel(客户ID, Navigation);
        }

        protected override void OnParentSet() {
            base.OnParentSet();
            // Parent is null only after the page has been detached.
            if (Parent == null) {
                DisposeBindingContext();
            }
        }

        protected void DisposeBindingContext() {
            BindingContext = null;
            // Subscribers receive this page as sender, keyed by the enum value's name.
            MessagingCenter.Send(this, 常量.MsgType.注销.ToString());
        }
    }
}
