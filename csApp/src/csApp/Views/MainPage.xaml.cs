/*
 * Switches the root's detail among pages picked from a menu, building each page on its first
 * request and reusing it afterwards. NavigateFromMenu looks up or creates a NavigationPage for an
 * id through CreatePage and swaps it in, while NavigateFromMenuPresented closes the menu.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using DORVOLIO.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace csApp.Views
{
    /// <summary>
    /// The app's root: MenuPage as the menu, the chosen page (HomePage first) as the detail.
    /// </summary>
    [DesignTimeVisible(false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : MasterDetailPage
    {
        /// <summary>Each page, once opened, is kept for its menu entry.</summary>
        readonly Dictionary<int, NavigationPage> MenuPages = new Dictionary<int, NavigationPage>();

        public MainPage()
        {
            InitializeComponent();
            MasterBehavior = MasterBehavior.Popover;
            // The detail built by InitializeComponent becomes the Home entry, so choosing Home
            // reuses it rather than building a second HomePage.
            MenuPages.Add((int)MenuItemType.Home, (NavigationPage)Detail);
        }

        /// <summary>Shows the page of the menu entry whose MenuItemType is id.</summary>
        public async Task NavigateFromMenu(int id)
        {
            if (!MenuPages.ContainsKey(id))
                MenuPages.Add(id, new NavigationPage(CreatePage((MenuItemType)id)));

            var newPage = MenuPages[id];
            // Choosing the page already shown leaves Detail unchanged, so nothing disappears and
            // reappears.
            if (Detail != newPage)
            {
                Detail = newPage;
                // On Android the call returns only after a 100 ms pause once the detail has
                // changed.
                if (Device.RuntimePlatform == Device.Android)
                    await Task.Delay(100);
            }
        }

        /// <summary>Closes the menu.</summary>
        public Task NavigateFromMenuPresented()
        {
            IsPresented = false;
            return Task.CompletedTask;
        }

        static Page CreatePage(MenuItemType id)
        {
            switch (id)
            {
                case MenuItemType.Search: return new ProductsPublicPage();
                case MenuItemType.Orders: return new OrdersListPage();
                case MenuItemType.Products: return new ProductsPage();
                case MenuItemType.Clients: return new ClientsPage();
                case MenuItemType.Report: return new ReportSelectPage();
                case MenuItemType.Config: return new ConfigPage();
                case MenuItemType.Suppliers: return new SuppliersPage();
                case MenuItemType.About: return new AboutPage();
                // Ids without their own case fall here; Home never does, since the constructor
                // registers it.
                default: return new HomePage();
            }
        }
    }
}
