/*
 * Declares two menu item kinds: Browse and About.
 */
namespace csApp.Models
{
    public enum MenuItemType
    {
        Browse,
        About
    }
}
