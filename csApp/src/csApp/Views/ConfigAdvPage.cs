/*
 * Creates its view model with this page's navigation, clears the binding and sends a message once
 * the page is detached, and opens a detail page for a tapped item.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DORVOLIO.ViewModels;
using DORVOLIO.Helpers;
using static csApp.Models.常量;

namespace csApp.Views
{
	// Learn more about making custom code visible in the Xamarin.Forms previewer
	// by visiting https://aka.ms/xamarinforms-previewer
	[DesignTimeVisible(false)]
	public partial class ConfigAdvPage : ContentPage
	{
		public ConfigAdvPage()
		{
			InitializeComponent();
			BindingContext = new ConfigAdvViewModel(Navigation);
		}

		protected override void OnParentSet()
		{
			base.OnParentSet();
			// A null parent means the page was removed, so cleanup runs only then.
			if (this.Parent == null)
			{
				DisposeBindingContext();
			}
		}

		protected void DisposeBindingContext()
		{
			if (this.BindingContext != null)
			{
				this.BindingContext = null;
			}
			
			// Sent even when the binding context was already null.
			MessagingCenter.Send(this, MsgType.注销.ToString());
		}

		async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			// An item of another type becomes null here and is passed on as is.
			COREIDS v = e.Item as COREIDS;
			await Navigation.PushAsync(new ConfigAdvCoreIDPage(v));
		}
	}
}
