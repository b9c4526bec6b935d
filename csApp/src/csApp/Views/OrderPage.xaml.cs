/*
 * Binds an order page to an OrderViewModel built from the given order, and when the page loses its
 * parent, clears that binding and broadcasts a MessagingCenter message typed by OrderPage.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DORVOLIO.ViewModels;
using DORVOLIO.Models;

namespace csApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrderPage : ContentPage
	{
		public OrderPage(Order contextOrder)
		{
			InitializeComponent();

			this.BindingContext = new OrderViewModel(contextOrder, Navigation);

			// Tapping the button focuses the picker, which opens its list.
			btnCategory.Clicked += (s, e) => { pickerCategory.Focus(); };

		}

		protected override void OnParentSet()
		{

			base.OnParentSet();
			// A null Parent means the page was detached, so cleanup runs only then.
			if (Parent == null)
			{
				DisposeBindingContext();
			}
		}
		protected void DisposeBindingContext()
		{
			BindingContext = null;

			MessagingCenter.Send<OrderPage>(this, csApp.Models.常量.MsgType.注销.ToString());
		}

		public abstract class MessageDialog
		{
			public abstract void ShowMessage(string title, string message, string buttonText);
			/// <summary>
			/// Settable factory; it stays null until assigned.
			/// </summary>
			public static Func<MessageDialog> Create { get; set; }
		}
	}
}
