/*
 * Clears the page's binding context when it is detached from its parent, then broadcasts a
 * MessagingCenter message with the page as sender.
 */
using static csApp.Models.常量;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace csApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoDetailPage : ContentPage
    {
        public PhotoDetailPage()
        {
            InitializeComponent();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // OnParentSet also runs when the page is attached, so cleanup happens only on removal.
            if (this.Parent == null)
            {
                DisposeBindingContext();
            }
        }

        protected void DisposeBindingContext()
        {
            this.BindingContext = null;
            //向XAML发送消息，以便XAML在它自己的上下文中处理
            MessagingCenter.Send<PhotoDetailPage>(this, MsgType.注销.ToString());
        }

    }
}
