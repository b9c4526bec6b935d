/*
 * Binds a client entry form to a view model made from the given client, shows the photos that view
 * model publishes, and, once the page is removed from its parent, clears the binding and messages
 * itself to drop both subscriptions.
 */
using DORVOLIO.Models;
using DORVOLIO.ViewModels;
using csApp.Models;
using System;
using Xamarin.Forms;
namespace csApp.Views
{
    public partial class ClientEntryPage : ContentPage
    {
        public ClientEntryPage(DORVOLIO.Models.Clients oneItem)
        {
            InitializeComponent();
            this.BindingContext = new ClientEntryViewModel(oneItem, Navigation);

            //拍照返回，更新图片
            MessagingCenter.Subscribe<ClientEntryViewModel, ImageSource>(this, 常量.MsgType.拍照结果.ToString(),
           (sender, arg) =>
           {
               // No source filter is given, so a photo from any sender of this type replaces the
               // image.
               this.PhotoImage.Source = arg;
           });
            //注销事件，释放自己对象
            MessagingCenter.Subscribe<ClientEntryPage>(this, 常量.MsgType.注销.ToString(), (sender) =>
           {
               MessagingCenter.Unsubscribe<ClientEntryPage>(this, 常量.MsgType.注销.ToString());
               MessagingCenter.Unsubscribe<ClientEntryViewModel, ImageSource>(this, 常量.MsgType.拍照结果.ToString());
           });
        }
        protected override void OnParentSet()
        {
            base.OnParentSet();
            // A null parent means the page was detached, so cleanup starts here.
            if (this.Parent == null)
            {
                DisposeBindingContext();
            }
        }
        protected void DisposeBindingContext()
        {
            this.BindingContext = null;
            MessagingCenter.Send<ClientEntryPage>(this, 常量.MsgType.注销.ToString());
        }
    }
}
