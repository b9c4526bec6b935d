/*
 * Binds the page to a ConfigAdvCoreIDViewModel built from its Navigation and the given COREIDS
 * value; once detached from its parent, it clears that binding and sends the 注销 message with
 * itself as sender.
 */
using DORVOLIO.ViewModels;
using csApp.Models;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace csApp.Views
{
    [DesignTimeVisible(false)]
    public partial class ConfigAdvCoreIDPage : ContentPage
    {
        public ConfigAdvCoreIDPage(DORVOLIO.Helpers.COREIDS coreid)
        {
            InitializeComponent();
            this.BindingContext = new ConfigAdvCoreIDViewModel(Navigation, coreid);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // A null Parent means the page was just removed, so the cleanup runs only then.
            if (this.Parent == null)
            {
                this.DisposeBindingContext();
            }
        }
        protected void DisposeBindingContext()
        {
            this.BindingContext = null;
            MessagingCenter.Send(this, 常量.MsgType.注销.ToString());
        }
    }
}
