/*
 * Bit flags that can be combined to hide values, hide status, or disable UI.
 */
using System;

namespace Fdi.Ui.ViewModel
{
    [Flags]
    public enum DisplayOptions
    {
        None = 0,
        HideValue = 1,
        HideStatusInfo = 2,
        DisableUi = 4,
        UseCustomChangeStateImage = 8,
    }
}
