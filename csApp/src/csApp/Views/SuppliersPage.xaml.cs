/*
 * Builds a SuppliersViewModel with the page's navigation, then listens on the default messenger.
 * "Message" strings are appended to ReceiveInfo, and "ViewAlert" suppliers push an entry page
 * bound to that supplier. When the page loses its parent, it clears its binding context,
 * unregisters, and broadcasts a MessagingCenter message.
 */
using System;
using DORVOLIO.Models.Entity;
using DORVOLIO.ViewModels;
using GalaSoft.MvvmLight.Messaging;
using static csApp.Models.常量;
using Xamarin.Forms;
namespace csApp.Views
{
    public partial class SuppliersPage : ContentPage
    {
        private string receiveInfo;
        public string ReceiveInfo
        {
            get { return receiveInfo; }
            set
            {
                receiveInfo = value;
            }
        }
        private async void OpenSupplierEntry(SuppliersLite supplier)
        {
            await this.Navigation.PushAsync(new SupplierEntryPage() { BindingContext = supplier });
        }

        public SuppliersPage()
        {
            InitializeComponent();
            BindingContext = new DORVOLIO.ViewModels.SuppliersViewModel(this.Navigation);
            Messenger.Default.Register<string>(this, "Message", (msg) =>
            {
                // ReceiveInfo starts null, which concatenation treats as empty, so a first message
                // "a" yields "a\n".
                ReceiveInfo = ReceiveInfo + msg + "\n";
            }
            );
            Messenger.Default.Register<SuppliersLite>(this, "ViewAlert", OpenSupplierEntry);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // A null Parent means the page was removed, so cleanup runs only then.
            if (Parent == null)
            {
                DisposeBindingContext();
            }
        }
        protected void DisposeBindingContext()
        {
            this.BindingContext = null;
            // A page that has left gets no more messages and opens no more entry pages.
            Messenger.Default.Unregister(this);
            // The message key is the enum member's name as a string, and the sender is this page.
            MessagingCenter.Send(this, MsgType.注销.ToString());
        }
    }
}
