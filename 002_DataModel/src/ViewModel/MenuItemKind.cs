namespace Fdi.Ui.ViewModel
{
    /// <summary>
    /// Each alias shares the value of Menu or Window, so a switch can list only one name for each
    /// value.
    /// </summary>
    public enum MenuItemKind
    {
        Menu,
        Window,
        Dialog,
        Action,
        Plugin,
        None,
        Group,
        MenuItemSeparator,

        // The names the menu tree and table views give a sub-menu shown in place and one shown in a window.
        ActionTreeMenu = Menu,
        MenuItem = Menu,
        Table = Menu,
        MenuWindow = Window,
    }
}
