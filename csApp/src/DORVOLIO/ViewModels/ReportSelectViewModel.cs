/*
 * Holds the navigation and title for a report selection page. Its only subscription is to the home
 * page's logout message, and that handler removes the same subscription, so it runs at most once
 * per instance.
 */
using DORVOLIO.Models;
using csApp.Models;
using csApp.Views;
using Xamarin.Forms;
using DORVOLIO.Services;
using static csApp.Models.常量;

namespace DORVOLIO.ViewModels
{
    public class ReportSelectViewModel : BaseViewModel
    {
        public INavigation Navigation { get; set; }
        public ReportSelectViewModel(INavigation navigation)
        {
            Navigation = navigation;
            Title = "中讯Core";
            MessagingCenter.Subscribe<HomePage>(this, MsgType.注销.ToString(), (sender) =>
            {
                MessagingCenter.Unsubscribe<HomePage>(this, MsgType.注销.ToString());
            });
        }
    }
}
