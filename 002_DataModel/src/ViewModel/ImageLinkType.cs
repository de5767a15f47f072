/*
 * Five link kinds; NONE is only an alias for None's value.
 */
namespace Fdi.Ui.ViewModel
{
    public enum ImageLinkType
    {
        Window,
        Dialog,
        Action,
        Plugin,
        None,
        NONE = None
    }
}
