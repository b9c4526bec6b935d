/*
 * When the page is removed from its parent, it drops its binding context and broadcasts a 注销
 * message with itself as sender.
 */
namespace DORVOLIO.ViewModels
{
    class cleanAll:Xamarin.Forms.ContentPage
    {
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent == null)
            {
                DisposeBindingContext();
            }
        }

        protected void DisposeBindingContext()
        {
            BindingContext = null;
            Xamarin.Forms.MessagingCenter.Send(this, csApp.Models.常量.MsgType.注销.ToString());
        }
    }
}
