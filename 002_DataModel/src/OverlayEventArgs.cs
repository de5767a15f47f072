/*
 * Delegate reporting an overlay's kind, value and visibility for a Guid invoke id.
 */
using System;


namespace Fdi.Ui
{
    public delegate void OverlayEventHandler(Guid invokeId, Object value, Overlay overlay, bool visibility);
}
