/*
 * Read-only order list. The parameterless constructor subscribes to TEST from HomePage and
 * forwards its text to 输出, and to 注销 from OrdersListPage, which removes both subscriptions. The
 * navigation constructor sets only Navigation and Title.
 */
using DORVOLIO.Services;
using csApp.Models;
using csApp.Views;
using FreeSql;
using System;
using Xamarin.Forms;

using static csApp.Models.常量;

namespace DORVOLIO.ViewModels
{
    /// <summary>
    /// 只读单据查看
    /// </summary>
    public class OrdersListViewModel : BaseViewModel
    {
        public INavigation Navigation { get; set; }
        /// <summary>
        /// The seconds part of the creation time as text; for example, 10:15:07 gives "7".
        /// </summary>
        private string 下单时间 { get; set; }  = DateTime.Now.Second.ToString();
        public OrdersListViewModel()
        {
            Title = "单据列表";
            MessagingCenter.Subscribe<HomePage, string>(this, MsgType.TEST.ToString(), (sender, arg) =>
            {
                输出(arg);
            });

            MessagingCenter.Subscribe<OrdersListPage>(this, MsgType.注销.ToString(), (sender) =>
            {
                MessagingCenter.Unsubscribe<HomePage, string>(this, MsgType.TEST.ToString());
                MessagingCenter.Unsubscribe<OrdersListPage>(this, MsgType.注销.ToString());
                输出("注销");
            });
        }
        public OrdersListViewModel(INavigation navigation)
        {
            Navigation = navigation;
            Title = "单据列表II";
        }

        public void 输出(string arg)
        {

        }

        /// <summary>
        /// Removes only the TEST subscription and leaves 注销 in place.
        /// </summary>
        public void 注销()
        {
            MessagingCenter.Unsubscribe<HomePage, string>(this, MsgType.TEST.ToString());
        }
    }
}
