namespace Fdi.Ui.ViewModel
{
    public enum MenuItemKind
    {
        Menu,
        Window,
        Dialog,
        Action,
        Plugin,
        None,
        ActionTreeMenu,
        Group,
        MenuItem,
        MenuItemSeparator,
        MenuWindow,
        Table
    }
}
