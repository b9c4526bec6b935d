/*
 * Shows one OrderDetails item through an OrdersProductViewModel, and drops that view model and
 * broadcasts a message once the page is detached from its parent.
 */
using Xamarin.Forms;
using DORVOLIO.ViewModels;
using csApp.Models;
using DORVOLIO.Models;


namespace csApp.Views
{
	public partial class OrdersProductEntryPage : ContentPage
	{
		public string 子目录 { get; } = "Product";

		public OrdersProductEntryPage(OrderDetails oneItem)
		{
			InitializeComponent();
			// The view model receives this page's Navigation so it can move between pages itself.
			this.BindingContext = new DORVOLIO.ViewModels.OrdersProductViewModel(oneItem, Navigation);
		}

		protected override void OnParentSet()
		{
			base.OnParentSet();

			// A null Parent means the page was removed from its container.
			if (Parent == null)
			{
				DisposeBindingContext();
			}
		}
		protected void DisposeBindingContext()
		{
			this.BindingContext = null;
			// Subscribers must listen for this same enum name string with OrdersProductEntryPage
			// as sender.
			MessagingCenter.Send<OrdersProductEntryPage>(this, 常量.MsgType.注销.ToString());


		}
	}
}
