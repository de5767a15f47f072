/*
 * Shows a pending action's content as a method overlay and coordinates closing it with an
 * IPendingActionControl. BeginClose asks the control to close and returns its own async result,
 * which is completed on the dispatcher once the control finishes. An abort-related engine error
 * counts as success and leaves the overlay up. Any other outcome removes the overlay and completes
 * with success or the error. The close handler starts this sequence only while the dialog is not
 * yet ready to close.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Fdi.Ui.Common.Utilities;
using UserControl = System.Windows.Controls.UserControl;

namespace Fdi.Ui.DefaultDeviceWindowFactory
{
  /// <summary>
  /// Interaction logic for PendingActionDialog.xaml
  /// </summary>
  public partial class PendingActionDialog : UserControl, IPendingActionDialog, INotifyPropertyChanged
  {
    private readonly IPendingActionControl _pendingActionControl;
    private readonly DeviceWindowFactory _deviceWindowFactory;
    private readonly IntPtr _windowHandle = IntPtr.Zero;
    private string _title = string.Empty;
    private Guid _invokeId;
    private bool _readyToClose;

    /// <summary>
    /// This constructor skips InitializeComponent and leaves the control and the factory null.
    /// </summary>
    public PendingActionDialog()
    {
      _invokeId = Guid.NewGuid();
    }

    public PendingActionDialog(IPendingActionControl pendingActionControl, IDeviceWindowFactory deviceWindowFactory)
    {
      _pendingActionControl = pendingActionControl;
      // Only a DeviceWindowFactory works here; any other implementation yields null.
      _deviceWindowFactory = deviceWindowFactory as DeviceWindowFactory;

      InitializeComponent();

      _invokeId = Guid.NewGuid();

      DataContext = this;
    }
    
    /// <summary>
    /// Both window adjustments run around raising the overlay in a single call, then the
    /// continuation runs. The handle passed is IntPtr.Zero because _windowHandle is never assigned.
    /// </summary>
    void IPendingActionDialog.ShowDialog(FrameworkElement content, Action continuation)
    {
      if (continuation == null)
        continuation = () => { };

      popupContent.Content = content;
      _deviceWindowFactory.AdjustWindowsBeforeDialogIsOpened(_windowHandle);
      _deviceWindowFactory.OverlayEventHandlerCallback(_invokeId, this, Overlay.MethodOverlay, true);

      _deviceWindowFactory.AdjustWindowsAfterDialogWasClosed(_windowHandle);

      continuation();
    }

    public IAsyncResult BeginClose(AsyncCallback callback, object asyncState)
    {
      var retVal = new ManualAsyncResult<bool>(callback, asyncState);
      _pendingActionControl.BeginClose(result => OnPendingActionControlClose(result, retVal), null);
      return retVal;
    }

    private void OnPendingActionControlClose(IAsyncResult asyncResult, ManualAsyncResult<Boolean> manualAsyncResult)
    {
      // The work is queued on the dialog's dispatcher, so it runs on the UI thread whichever
      // thread invoked the callback.
      Dispatcher.BeginInvoke(new Action(() =>
      {
        Exception exception = null;
        try
        {
          _pendingActionControl.EndClose(asyncResult);
        }
        catch (Exception e)
        {
          if (e is UiEngineException)
          {
            // These two codes report success without setting _readyToClose or removing the
            // overlay, so the dialog stays shown.
            if ((e as UiEngineException).ErrorCode == UiEngineErrorCode.AbortingPendingAction || (e as UiEngineException).ErrorCode == UiEngineErrorCode.RefuseToAbortActionExecution)
            {
              manualAsyncResult.ReportCompletion(true);
              return;
            }
          }
          exception = e;
        }

        // Marks the dialog as closed for OnClose before the overlay is removed, whether EndClose
        // succeeded or failed.
        _readyToClose = true;
        _deviceWindowFactory.OverlayEventHandlerCallback(_invokeId, this, Overlay.MethodOverlay, false);

        if (exception == null)
        {
          manualAsyncResult.ReportCompletion(true);
          return;
        }
        manualAsyncResult.ReportFailure(exception);
      }));
    }

    public void EndClose(IAsyncResult asyncResult)
    {
      var manualAsyncResult = (ManualAsyncResult<bool>)asyncResult;
      // Waiting on the UI thread could never finish, because completion is itself queued to this
      // dispatcher.
      if (!manualAsyncResult.IsCompleted && Dispatcher.CheckAccess())
      {
        throw new InvalidOperationException("It is illegal to wait for the completion of pending action dialog closing on UI thread.");
      }
      var isSuccessfull = manualAsyncResult.Result;
    }
    
    /// <summary>
    /// Always returns true without changing focus or state.
    /// </summary>
    public bool Activate()
    {
      return true;
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void OnPropertyChanged(string propertyName)
    {
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
      {
        var e = new PropertyChangedEventArgs(propertyName);
        handler(this, e);
      }
    }

    public event EventHandler Closed;
    
    public string Title
    {
      get { return _title; }
      set
      {
        _title = value;
        OnPropertyChanged("Title");
      }
    }

    /// <summary>
    /// Gets or sets ToolTip.
    /// </summary>
    object IDeviceWindowBase.ToolTip
    {
      get { return ToolTip; }
      set { ToolTip = value; }
    }

    /// <summary>
    /// Before a close has completed, each close event starts a new BeginClose and discards any
    /// exception from EndClose; once _readyToClose is set, the event does nothing.
    /// </summary>
    private void OnClose(object sender, RoutedEventArgs e)
    {
      if (!_readyToClose)
      {
        BeginClose(result =>
        {
          var isDispatcherThread = Dispatcher.CheckAccess();
          try
          {
            EndClose(result);
          }
          catch(Exception)
          {
          }
        }, null);
        return;
      }
    }
  }
}
