/*
 * Puts caller-supplied content in a dialog window and sets whether the OK/Apply/Cancel buttons
 * show. ShowDialog then calls the factory's before-open and after-close adjustments back to back,
 * runs the continuation, and only then raises the popup overlay. CloseOverlay sends the matching
 * lowering call.
 */
using System;
using System.Globalization;
using System.Windows;

namespace Fdi.Ui.DefaultDeviceWindowFactory
{
  internal class EddDialog : EddWindowBase, IEddDialog
  {
    /// <summary>
    /// This is never assigned here, so both adjustment calls in ShowDialog receive IntPtr.Zero.
    /// </summary>
    private readonly IntPtr _windowHandle = IntPtr.Zero;
    private DeviceWindowFactory _deviceWindowFactory;

    public EddDialog(DeviceWindowFactory windowFactory, IEditContext editContext, CultureInfo culture)
      : base(windowFactory, editContext, culture)
    {
      _deviceWindowFactory = windowFactory;
    }

    public void ShowDialog(FrameworkElement content, bool showOkApplyCancel, Action continuation)
    {
      // A null continuation is replaced with a no-op, so the call below needs no null check.
      if (continuation == null)
        continuation = () => { };

      ContentControl.Content = content;
      ShowOkApplyCancel = showOkApplyCancel;
      WindwoFactory.AdjustWindowsBeforeDialogIsOpened(_windowHandle);

      WindwoFactory.AdjustWindowsAfterDialogWasClosed(_windowHandle);

      continuation();

      // The overlay is reported only after the continuation returns; true here is paired with the
      // false sent by CloseOverlay.
      _deviceWindowFactory.OverlayEventHandlerCallback(_invokeId, this, Overlay.PopupOverlay, true);
    }

    protected override void CloseOverlay()
    {
      _deviceWindowFactory.OverlayEventHandlerCallback(_invokeId, this, Overlay.PopupOverlay, false);
    }

    public string RevertText { get { return _revertText; } }
    public string OkText { get { return _okText; } }
    public string ApplyText { get { return _applyText; } }
    public string CancelText { get { return _cancelText; } }
    public string CloseText { get { return _closeText; } }

    object IDeviceWindowBase.ToolTip
    {
      get { return ToolTip; }
      set { ToolTip = value; }
    }
  }
}
