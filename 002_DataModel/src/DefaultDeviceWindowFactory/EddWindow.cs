/*
 * Shows caller-supplied content in a window and reports a popup overlay to the factory. Show sets
 * the content and button visibility, asks the factory to refresh the modality state of every
 * window, then raises the overlay; CloseOverlay lowers it.
 */
using System.Globalization;
using System.Windows;

namespace Fdi.Ui.DefaultDeviceWindowFactory
{
  internal class EddWindow : EddWindowBase, IEddWindow
  {
    private DeviceWindowFactory _deviceWindowFactory;

    public EddWindow(DeviceWindowFactory windowFactory, IEditContext editContext, CultureInfo culture)
      : base(windowFactory, editContext, culture)
    {
      _deviceWindowFactory = windowFactory;
      // An edit context that already holds changes enables the action buttons from the start; a
      // null context leaves the base default.
      if (editContext != null && editContext.HasChanges)
      {
        IsActionEnabled = true;
      }
    }

    public void Show(FrameworkElement content, bool showOkApplyCancel)
    {
      ContentControl.Content = content;
      ShowOkApplyCancel = showOkApplyCancel;
      WindwoFactory.UpdateModalityStateOfAllWindows();
      _deviceWindowFactory.OverlayEventHandlerCallback(_invokeId, this, Overlay.PopupOverlay, true);
    }

    protected override void CloseOverlay()
    {
      _deviceWindowFactory.OverlayEventHandlerCallback(_invokeId, this, Overlay.PopupOverlay, false);
    }

    object IDeviceWindowBase.ToolTip
    {
      get { return ToolTip; }
      set { ToolTip = value; }
    }
  }
}
