/*
 * Builds the side menu from the permission flags on the shared GlobalValue service and passes each
 * tap to the root MainPage for navigation. The list is rebuilt when an Authent message arrives,
 * and for two of the senders the home page is also opened. When the page loses its parent, it
 * clears its binding context and sends the 注销 message to itself, and that handler removes all four
 * subscriptions.
 */
using csApp.Views;
using DORVOLIO.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using DORVOLIO.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using DORVOLIO.Services;

namespace csApp.Views
{
    [DesignTimeVisible(false)]
    public partial class MenuPage : ContentPage
    {
        /// <summary>
        /// Replaced with a new list on each 初始化 call rather than changed in place.
        /// </summary>
        List<HomeMenuItem> menuItems;

        /// <summary>
        /// Evaluated on every access. If the main page is not a MainPage, this is null and every
        /// navigation call below would throw.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;
        /// <summary>
        /// Resolved once at construction, so Startup.serviceProvider must already be built.
        /// GetRequiredService throws if GlobalValue is not registered.
        /// </summary>
        readonly GlobalValue 公共 = Startup.serviceProvider.GetRequiredService<GlobalValue>();
        public MenuPage()
        {
            // Must run first, because 初始化 and the tap handler both use ListViewMenu, which comes
            // from the XAML.
            InitializeComponent();

            // Three senders share the Authent message: this one only rebuilds the menu, while the
            // two below also open the home page.
            MessagingCenter.Subscribe<ConfigAdvCoreIDViewModel>(this, csApp.Models.常量.MsgType.Authent.ToString(), (sender) => {
                初始化();
            });
            MessagingCenter.Subscribe<UserEntryViewModel>(this, csApp.Models.常量.MsgType.Authent.ToString(), (sender) => {
                登录后();
            });
            MessagingCenter.Subscribe<HomeViewModel>(this, csApp.Models.常量.MsgType.Authent.ToString(), (sender) => {
                登录后();
            });
            // No source filter is given, so a 注销 sent by any MenuPage reaches this handler. It
            // removes its own subscription along with the three Authent ones.
            MessagingCenter.Subscribe<MenuPage>(this, csApp.Models.常量.MsgType.注销.ToString(), (sender) => {
                MessagingCenter.Unsubscribe<MenuPage>(this, csApp.Models.常量.MsgType.注销.ToString());
                MessagingCenter.Unsubscribe<ConfigAdvCoreIDViewModel>(this, csApp.Models.常量.MsgType.Authent.ToString());
                MessagingCenter.Unsubscribe<UserEntryViewModel>(this, csApp.Models.常量.MsgType.Authent.ToString());
                MessagingCenter.Unsubscribe<HomeViewModel>(this, csApp.Models.常量.MsgType.Authent.ToString());
            });
            初始化();
            ListViewMenu.ItemTapped += async (s, e) =>
            {
                if (e.Item == null)
                    return;

                var item = (HomeMenuItem)e.Item;
                // Cast to int to match the int parameter of NavigateFromMenu.
                var itemId = (int)item.Id;
                // The login item opens the home page instead of its own; every other item passes
                // its Id unchanged.
                switch (itemId)
                {
                    //用户
                    case (int)MenuItemType.Login:
                        await RootPage.NavigateFromMenu((int)MenuItemType.Home);
                        break;
                    default:
                        await RootPage.NavigateFromMenu(itemId);
                        break;
                }
                // Runs only after the chosen navigation has been awaited.
                await RootPage.NavigateFromMenuPresented();
            };
        }
        /// <summary>
        /// Does not refresh the menu, so permission changes reach the list only through messages.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// The list is rebuilt before navigating, so the menu already reflects the new flags.
        /// Because this is async void, navigation exceptions cannot be caught by callers.
        /// </summary>
        private async void 登录后()
        {
            初始化();
            await RootPage.NavigateFromMenu((int)MenuItemType.Home);
        }
        private void 初始化()
        {

            // Home and Search always come first, whether or not 已登录 is set.
            menuItems = new List<HomeMenuItem>
            {
                new HomeMenuItem {Id = MenuItemType.Home, Title = "主页",PageType = typeof(HomePage) },
                new HomeMenuItem {Id = MenuItemType.Search, Title = "查询",PageType = typeof(ProductsPublicPage) }
            };

            // For example, with 已登录 and only Sale_Product_Customer set, the menu has 8 items:
            // Home, Search, Products, Orders, Clients, Login, Config and About. The three items
            // gated by Sale_Product_Customer always appear together.
            if (公共.用户权限.已登录)
            {
                if (公共.用户权限.Sale_Product_Customer)
                {
                    menuItems.Add(new HomeMenuItem { Id = MenuItemType.Products, Title = "商品", PageType = typeof(ProductsPage) });
                }
                if (公共.用户权限.Sale_Product_Customer)
                {
                    menuItems.Add(new HomeMenuItem { Id = MenuItemType.Orders, Title = "销售", PageType = typeof(OrdersListPage) });
                }
                if (公共.用户权限.Sale_Product_Customer)
                {
                    menuItems.Add(new HomeMenuItem { Id = MenuItemType.Clients, Title = "客户", PageType = typeof(ClientsPage) });
                }
                if (公共.用户权限.ReportHide)
                {
                    menuItems.Add(new HomeMenuItem { Id = MenuItemType.Report, Title = "报表", PageType = typeof(ReportSelectPage) });
                }
                if (公共.用户权限.Purchase_PricePurchase)
                {
                    menuItems.Add(new HomeMenuItem { Id = MenuItemType.Suppliers, Title = "供应商", PageType = typeof(SuppliersPage) });
                }
            }
            // Always present. Only its title depends on 已登录, and tapping it opens Home.
            menuItems.Add(new HomeMenuItem { Id = MenuItemType.Login, Title = 公共.用户权限.已登录 ? "注销" : "登录", PageType = typeof(UserProfilePage) });
            menuItems.Add(new HomeMenuItem { Id = MenuItemType.Config, Title = "设置", PageType = typeof(ConfigPage) });
            menuItems.Add(new HomeMenuItem { Id = MenuItemType.About, Title = "关于", PageType = typeof(AboutPage) });

            ListViewMenu.ItemsSource = menuItems;
        }
        protected override void OnParentSet()
        {
            base.OnParentSet();

            // A null Parent means the page has been removed from its container.
            if (Parent == null)
            {
                DisposeBindingContext();
            }
        }

        protected void DisposeBindingContext()
        {
            BindingContext = null;
            // Sent after the binding context is cleared, and it triggers the unsubscribe handler
            // registered in the constructor.
            MessagingCenter.Send<MenuPage>(this, csApp.Models.常量.MsgType.注销.ToString());
        }
    }
}
