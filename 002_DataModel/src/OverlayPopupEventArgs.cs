/*
 * Delegate passing a single boolean value, named for popup overlay notifications.
 */
namespace Fdi.Ui
{
    public delegate void OverlayPopupHandler(bool value);
}
