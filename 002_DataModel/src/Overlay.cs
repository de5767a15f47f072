/*
 * Two overlay kinds, popup and method, passed to OverlayEventHandler.
 */
namespace Fdi.Ui
{
    public enum Overlay
    {
        PopupOverlay,
        MethodOverlay
    }
}
