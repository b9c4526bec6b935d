/*
 * Describes one menu entry by its MenuItemType, the title shown and the page Type to open; the
 * enum lists ten entry kinds.
 */
using System;

namespace DORVOLIO.Models
{
    public enum MenuItemType
    {
        Home,
        Search,
        Orders,
        Products,
        Clients,
        Report,
        Config,
        Login,
        About,
        Suppliers
    }
    public class HomeMenuItem
    {
        public MenuItemType Id { get; set; }

        public string Title { get; set; }

        public Type PageType { get; set; }
    }
}
