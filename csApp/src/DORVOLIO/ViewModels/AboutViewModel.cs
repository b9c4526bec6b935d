/*
 * Sets the page title and builds two commands: one opens a fixed web address in the
 * system-preferred browser, the other opens this app's settings screen.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace DORVOLIO.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public ICommand OpenWebCommand { get; }
        public ICommand ShowSettingsUI { get; }

        public AboutViewModel()
        {
            Title = "关于";
            OpenWebCommand = new Command(() => { Browser.OpenAsync(new Uri("https://www.vendor.example"), BrowserLaunchMode.SystemPreferred); });
            ShowSettingsUI = new Command(() => { AppInfo.ShowSettingsUI(); });
        }
    }
}
