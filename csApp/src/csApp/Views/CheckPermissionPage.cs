/*
 * Xamarin.Forms page that clears its binding context and sends the 注销 message once detached from
 * its parent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace csApp.Views
{
	public partial class CheckPermissionPage : ContentPage
	{

		public CheckPermissionPage()
		{
			InitializeComponent();
		}
		protected override void OnParentSet()
		{
			base.OnParentSet();
			// A null parent means the page was detached, so cleanup runs only then.
			if (Parent == null)
				DisposeBindingContext();
		}
		protected void DisposeBindingContext()
		{
			BindingContext = null;
			MessagingCenter.Send(this, Models.常量.MsgType.注销.ToString());
		}
	}
}
