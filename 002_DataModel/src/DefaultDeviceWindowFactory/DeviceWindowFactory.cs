/*
 * Creates device windows, dialogs and message boxes on the UI thread, and keeps that thread's
 * windows and remotely hosted UIP windows in a consistent owner and enabled state while dialogs
 * are open. Begin methods either finish at once after a dispatcher-thread check, or queue their
 * work onto the captured dispatcher; End methods read the ManualAsyncResult and refuse to wait on
 * the UI thread. Each opened dialog or message box is pushed onto a modality stack, and every
 * change calls UpdateModalityStateOfAllWindows. That method sorts the non-modal windows by
 * z-order, chains ownership through them and the stack, and leaves only the newest dialog enabled.
 * Remote UIP windows are kept in entries that also hold their message boxes and file dialogs, so
 * closing one also removes those from the stack.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using Fdi.Ui.Common.Utilities;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.DefaultDeviceWindowFactory
{
    public class DeviceWindowFactory : IDeviceWindowFactory
    {
        #region Constants

        /// <summary>
        /// Pixel allowances used by the static window-size calculations at the end of the class:
        /// frame and vertical scrollbar for the width, horizontal scrollbar and frame for the
        /// height.
        /// </summary>
        private const double WidthOfWindowFrame = 20;
        private const double WidthOfVerticalScrollbar = 20;
        private const double HeightOfHorizontalScrollbar = 20;
        private const double HeightOfWindowFrame = 40;
        private const double MinimumVisibleRowItems = 5;
        private const double MinimumVisibleRowItemsWithOutScroll = 15;
        /// <summary>
        /// The WS_EX_NOACTIVATE extended-style bit; thread windows that have it are skipped when
        /// the modality state is updated.
        /// </summary>
        private const int WsExNoActivate = 0x08000000;

        #endregion

        #region Implementation of IDeviceWindowFactory

        #region Properties

        public OverlayEventHandler OverlayEventHandlerCallback { get; set; }

        public OverlayPopupHandler OverlayPopupHandlerCallback { get; set; }

        /// <summary>
        /// Dispatcher captured by the constructor; every VerifyAccess and CheckAccess in this class
        /// compares against this thread.
        /// </summary>
        public Dispatcher Dispatcher
        {
            get
            {
                return _dispatcher;
            }
        }

        #endregion

        #region Edd Window Factory

        /// <summary>
        /// Runs synchronously on the UI thread: the window is built and the result completed before
        /// it is returned, so the AsyncCallback fires before this method returns. A failure during
        /// creation is stored in the result rather than thrown here.
        /// </summary>
        public IAsyncResult BeginCreateEddWindow(IEditContext editContextOfInvokingWindow, UidLayoutSettings layoutSettings, AsyncCallback asyncCallback, object asyncState)
        {
            _dispatcher.VerifyAccess();

            var asyncResult = new ManualAsyncResult<IEddWindow>(asyncCallback, asyncState);
            try
            {
                asyncResult.ReportCompletion(CreateEddWindow(editContextOfInvokingWindow, layoutSettings, _currentCulture));
            }
            catch (Exception e)
            {
                asyncResult.ReportFailure(e);
            }

            return asyncResult;
        }

        /// <summary>
        /// Because the matching Begin completes at once, an incomplete result here means the result
        /// came from somewhere else. The method throws rather than blocking the UI thread.
        /// </summary>
        public IEddWindow EndCreateEddWindow(IAsyncResult asyncResult)
        {
            _dispatcher.VerifyAccess();

            // The cast throws InvalidCastException if the result was not created by
            // BeginCreateEddWindow.
            var batchedAsyncResult = (ManualAsyncResult<IEddWindow>)asyncResult;

            if (!batchedAsyncResult.IsCompleted)
            {
                throw new InvalidOperationException("It is illegal to wait for the completion of a Edd Window creation on UI thread.");
            }

            return batchedAsyncResult.Result;
        }

        /// <summary>
        /// Throws on a null invoking context; BeginCreateEddWindow turns that into a failed result.
        /// </summary>
        private IEddWindow CreateEddWindow(IEditContext editContextOfInvokingWindow, UidLayoutSettings layoutSettings, CultureInfo culture)
        {
            if (editContextOfInvokingWindow == null)
            {
                throw new ArgumentNullException(nameof(editContextOfInvokingWindow));
            }

            // If a provider is configured, it may supply a different edit context for the new
            // window. A null reply, or no provider at all, falls back to the invoking window's own
            // context.
            var editContext = _editContextProvider != null ?
                _editContextProvider(editContextOfInvokingWindow, false) ?? editContextOfInvokingWindow :
                editContextOfInvokingWindow;

            return new EddWindow(this, editContext, culture);
        }

        #endregion

        #region Edd Dialog Factory

        /// <summary>
        /// Follows the same synchronous pattern as BeginCreateEddWindow. The helper completes the
        /// result itself, and exceptions become failures on the result.
        /// </summary>
        public IAsyncResult BeginCreateEddDialog(IEditContext editContextOfInvokingWindow, UidLayoutSettings layoutSettings, AsyncCallback asyncCallback, object asyncState)
        {
            _dispatcher.VerifyAccess();

            var asyncResult = new ManualAsyncResult<IEddDialog>(asyncCallback, asyncState);

            try
            {
                CreateEddDialog(editContextOfInvokingWindow, layoutSettings, asyncResult);
            }
            catch (Exception e)
            {
                asyncResult.ReportFailure(e);
            }

            return asyncResult;
        }

        public IEddDialog EndCreateEddDialog(IAsyncResult asyncResult)
        {
            _dispatcher.VerifyAccess();

            var batchedAsyncResult = (ManualAsyncResult<IEddDialog>)asyncResult;

            if (!batchedAsyncResult.IsCompleted)
            {
                throw new InvalidOperationException("It is illegal to wait for the completion of a Edd Dialog creation on UI thread.");
            }

            return batchedAsyncResult.Result;
        }

        /// <summary>
        /// Completes the result directly instead of returning a dialog, so completion and the
        /// callback happen inside the Begin call.
        /// </summary>
        private void CreateEddDialog(IEditContext editContextOfInvokingWindow, UidLayoutSettings layoutSettings, ManualAsyncResult<IEddDialog> manualAsyncResult)
        {
            if (editContextOfInvokingWindow == null)
            {
                throw new ArgumentNullException(nameof(editContextOfInvokingWindow));
            }

            var editContext = _editContextProvider != null ?
                _editContextProvider(editContextOfInvokingWindow, false) ?? editContextOfInvokingWindow :
                editContextOfInvokingWindow;

            var eddDialog = new EddDialog(this, editContext, _currentCulture);
            manualAsyncResult.ReportCompletion(eddDialog);
        }

        #endregion

        #region Pending Action Dialog Factory
        /// <summary>
        /// Synchronous on the UI thread, like the other creation methods. Argument checks in the
        /// helper surface as a failed result, not as a thrown exception.
        /// </summary>
        public IAsyncResult BeginCreatePendingActionDialog(IPendingActionControl pendingActionControl, IEditContext editContextOfInvokingWindow, UidLayoutSettings layoutSettings, AsyncCallback asyncCallback, object asyncState)
        {
            _dispatcher.VerifyAccess();

            var asyncResult = new ManualAsyncResult<IPendingActionDialog>(asyncCallback, asyncState);

            try
            {
                CreatePendingActionDialog(pendingActionControl, layoutSettings, asyncResult);
            }
            catch (Exception e)
            {
                asyncResult.ReportFailure(e);
            }

            return asyncResult;
        }

        public IPendingActionDialog EndCreatePendingActionDialog(IAsyncResult asyncResult)
        {
            _dispatcher.VerifyAccess();

            var batchedAsyncResult = (ManualAsyncResult<IPendingActionDialog>)asyncResult;

            if (!batchedAsyncResult.IsCompleted)
            {
                throw new InvalidOperationException("It is illegal to wait for the completion of a PendingAction Dialog creation on UI thread.");
            }

            return batchedAsyncResult.Result;
        }

        /// <summary>
        /// Both the control and the layout settings must be non-null; either null yields
        /// ArgumentNullException, which the caller records on the result.
        /// </summary>
        private void CreatePendingActionDialog(IPendingActionControl pendingActionControl, UidLayoutSettings layoutSettings, ManualAsyncResult<IPendingActionDialog> manualAsyncResult)
        {
            if (pendingActionControl == null)
            {
                throw new ArgumentNullException(nameof(pendingActionControl));
            }

            if (layoutSettings == null)
            {
                throw new ArgumentNullException(nameof(layoutSettings));
            }

            var pendingActionDialog = new PendingActionDialog(pendingActionControl, this);
            manualAsyncResult.ReportCompletion(pendingActionDialog);

        }
        #endregion

        #region MessageBox Service Callbacks

        /// <summary>
        /// Thin wrapper over a window handle. It routes owner changes either to the remote UIP
        /// process or to a local SetWindowLong call, and gives handle-based equality.
        /// </summary>
        private class Win32Window
        {
            private readonly DeviceWindowFactory _deviceWindowFactory;

            public Win32Window(IntPtr handle, DeviceWindowFactory deviceWindowFactory)
            {
                Handle = handle;
                _deviceWindowFactory = deviceWindowFactory;
            }

            public IntPtr Handle { get; }

            /// <summary>
            /// A null owner becomes IntPtr.Zero, which clears the owner. Handles of a tracked UIP
            /// window, or of one of its message boxes, are owned by another process, so their owner
            /// is set through the UIP callback proxy. Any other handle is changed locally.
            /// </summary>
            public void SetOwner(IntPtr? owner)
            {
                var ownerWindowHandle = owner ?? IntPtr.Zero;
                var entry = _deviceWindowFactory._uipWindows.FirstOrDefault(entry => entry.UipWindow.WindowHandle == Handle || entry.MessageBoxes.Contains(Handle));
                if (entry != null)
                {
                    SetOwnerOfRemoteWindow(entry, ownerWindowHandle);
                }
                else
                {
                    TrySetWindowLong(ownerWindowHandle);
                }
            }

            /// <summary>
            /// Disabling a window blocks its mouse and keyboard input; this is how the modality
            /// stack keeps lower windows inert while a dialog is open.
            /// </summary>
            public void Enable(bool enable)
            {
                Win32.EnableWindow(Handle, enable);
            }

            /// <summary>
            /// Equality and hash use only the handle. Wrappers are rebuilt on every update, so
            /// Contains, Union and Remove must treat two wrappers of the same handle as one window.
            /// </summary>
            public override int GetHashCode()
            {
                return Handle.ToInt32();
            }

            public override bool Equals(object obj)
            {
                var windowFromList = obj as Win32Window;
                return windowFromList != null && windowFromList.Handle == Handle;
            }

            /// <summary>
            /// Failures of the remote call, such as a UIP process that is gone, are traced and
            /// swallowed so that one window cannot stop the update of the others.
            /// </summary>
            private void SetOwnerOfRemoteWindow(RemoteUipWindowEntry remoteUipWindowEntry, IntPtr parentHandle)
            {
                try
                {
                    remoteUipWindowEntry.UipWindow.UipInfo.UipServiceCallbackProxy.SetWindowOwner(Handle, parentHandle);
                }
                catch (Exception e)
                {
                    _deviceWindowFactory.Trace(TraceEventTypes.Error, "Failed to adjust OWNER for remote window." + e.Message);
                }
            }

            /// <summary>
            /// Sets GWL_HWNDPARENT, the owner of a top-level window. Errors are traced instead of
            /// propagated.
            /// </summary>
            private void TrySetWindowLong(IntPtr ownerWindowHandle)
            {
                try
                {
                    Win32.SetWindowLong(new HandleRef(null, Handle), Win32.GWL_HWNDPARENT, ownerWindowHandle);
                }
                catch (Exception e)
                {
                    _deviceWindowFactory.Trace(TraceEventTypes.Error, "Failed to adjust OWNER for window." + e.Message);
                }
            }
        }

        /// <summary>
        /// May be called from any thread: the work is queued with BeginInvoke and the result is
        /// returned at once, then completed later on the UI thread. Null and already-registered
        /// windows fail the result. A modal UIP window joins the modality stack; a non-modal one
        /// only triggers a recomputation so it joins the owner chain.
        /// </summary>
        public IAsyncResult BeginUipWindowOpened(IRemoteUipWindow uipWindow, AsyncCallback asyncCallback, object asyncState)
        {
            var asyncResult = new ManualAsyncResult<bool>(asyncCallback, asyncState);
            _dispatcher.BeginInvoke(new Action(() =>
            {
                if (uipWindow == null)
                {
                    asyncResult.ReportFailure(new ArgumentNullException(nameof(uipWindow)));
                    return;
                }

                var entry = _uipWindows.FirstOrDefault(x => x.UipWindow == uipWindow);
                if (entry != null)
                {
                    asyncResult.ReportFailure(new InvalidOperationException("UIP window is already opened."));
                    return;
                }

                var newEntry = new RemoteUipWindowEntry(uipWindow, this);
                _uipWindows.Add(newEntry);

                if (uipWindow.IsModal)
                {
                    AdjustWindowsBeforeDialogIsOpened(uipWindow.WindowHandle);
                }
                else
                {
                    UpdateModalityStateOfAllWindows();
                }

                // The bool value carries nothing; callers only care about completion or failure.
                asyncResult.ReportCompletion(false);
            }));

            return asyncResult;
        }

        /// <summary>
        /// Throws only when the result is still pending and the caller is the UI thread. The queued
        /// action can run only on that thread, so waiting there would never finish.
        /// </summary>
        public void EndUipWindowOpened(IAsyncResult asyncResult)
        {
            var manualAsyncResult = (ManualAsyncResult<bool>)asyncResult;
            if (!manualAsyncResult.IsCompleted && Dispatcher.CheckAccess())
            {
                //It is prohibited to wait for the file dialog to be opened on the same thread, since this will freeze the UI
                //1. UIP performs some action
                //2. device view model validates pre/post edit action of parameter
                //3. device view model opens file dialog to get action parameters
                //4. file dialog sends this callback
                throw new InvalidOperationException("It is illegal to wait for the completion of asynchronous window closing on UI thread.");
            }

            var result = manualAsyncResult.Result;
        }

        /// <summary>
        /// Queued onto the dispatcher like BeginUipWindowOpened. The entry is disposed before
        /// removal, so its file dialogs are closed and its message boxes are taken off the modality
        /// stack before the owner chain is rebuilt.
        /// </summary>
        public IAsyncResult BeginUipWindowClosed(IRemoteUipWindow uipWindow, AsyncCallback asyncCallback, object asyncState)
        {
            var asyncResult = new ManualAsyncResult<bool>(asyncCallback, asyncState);
            _dispatcher.BeginInvoke(new Action(() =>
            {
                if (uipWindow == null)
                {
                    asyncResult.ReportFailure(new ArgumentNullException(nameof(uipWindow)));
                    return;
                }

                var entry = _uipWindows.FirstOrDefault(x => x.UipWindow == uipWindow);
                if (entry == null)
                {
                    asyncResult.ReportFailure(new InvalidOperationException("BeginUipWindowClosed is called with uipWindow instance that is not controlled by device window factory"));
                    return;
                }

                // Dispose needs the factory's modality stack and must run before the recomputation
                // below; otherwise stale dialog handles would stay in the stack and keep other
                // windows disabled.
                entry.Dispose();
                _uipWindows.Remove(entry);

                if (uipWindow.IsModal)
                {
                    AdjustWindowsAfterDialogWasClosed(uipWindow.WindowHandle);
                }
                else
                {
                    UpdateModalityStateOfAllWindows();
                }

                asyncResult.ReportCompletion(false);
            }));

            return asyncResult;
        }

        /// <summary>
        /// Same rule as EndUipWindowOpened: an unfinished result may not be awaited on the UI
        /// thread.
        /// </summary>
        public void EndUipWindowClosed(IAsyncResult asyncResult)
        {
            var manualAsyncResult = (ManualAsyncResult<bool>)asyncResult;
            if (!manualAsyncResult.IsCompleted && _dispatcher.CheckAccess())
            {
                //It is prohibited to wait for the file dialog to be opened on the same thread, since this will freeze the UI
                //1. UIP performs some action
                //2. device view model validates pre/post edit action of parameter
                //3. device view model opens file dialog to get action parameters
                //4. file dialog sends this callback
                throw new InvalidOperationException("It is illegal to wait for the completion of asynchronous window closing on UI thread.");
            }

            var result = manualAsyncResult.Result;
        }

        /// <summary>
        /// Records a message box shown by a remote UIP window. Its handle is stored under the
        /// owner's entry, so Win32Window.SetOwner sends owner changes for it to the remote proxy.
        /// It is also pushed onto the modality stack, which disables every other window until it
        /// closes.
        /// </summary>
        public IAsyncResult BeginMessageBoxOpened(IntPtr messgaeBoxWindowHandle, IRemoteUipWindow owner, AsyncCallback asyncCallback, object asyncState)
        {
            //MessageBox callbacks are implemented in this class, since we can track MessageBoxes 
            //z-order only if they are running on UI thread

            var asyncResult = new ManualAsyncResult<bool>(asyncCallback, asyncState);
            _dispatcher.BeginInvoke(new Action(() =>
            {
                var entry = _uipWindows.FirstOrDefault(x => x.UipWindow == owner);
                if (entry == null)
                {
                    asyncResult.ReportFailure(new InvalidOperationException("BeginMessageBoxOpened called from uipWindow instance that is not controlled by device window factory"));
                    return;
                }

                entry.MessageBoxes.Add(messgaeBoxWindowHandle);

                AdjustWindowsBeforeDialogIsOpened(messgaeBoxWindowHandle);

                asyncResult.ReportCompletion(false);
            }));

            return asyncResult;
        }

        /// <summary>
        /// Requires the UI thread and a result that has already completed; the caller must wait for
        /// the AsyncCallback before calling this.
        /// </summary>
        public void EndMessageBoxOpened(IAsyncResult asyncResult)
        {
            //MessageBox callbacks are implemented in this class, since we can track MessageBoxes 
            //z-order only if they are running on UI thread

            _dispatcher.VerifyAccess();

            var manualAsyncResult = (ManualAsyncResult<bool>)asyncResult;
            if (!manualAsyncResult.IsCompleted)
            {
                throw new InvalidOperationException("It is illegal to wait for the BeginShowMessageBox() asynchronous operation completion on UI thread.");
            }

            var result = manualAsyncResult.Result;
        }

        /// <summary>
        /// Reverses BeginMessageBoxOpened: the handle is dropped from the owner's entry and from
        /// the modality stack, and the previous dialog, or all windows, become enabled again.
        /// </summary>
        public IAsyncResult BeginMessageBoxClosed(IntPtr messgaeBoxWindowHandle, IRemoteUipWindow owner, AsyncCallback asyncCallback, object asyncState)
        {
            //MessageBox callbacks are implemented in this class, since we can track MessageBoxes 
            //z-order only if they are running on UI thread

            var asyncResult = new ManualAsyncResult<bool>(asyncCallback, asyncState);
            _dispatcher.BeginInvoke(new Action(() =>
            {
                var entry = _uipWindows.FirstOrDefault(x => x.UipWindow == owner);
                if (entry == null)
                {
                    asyncResult.ReportFailure(new InvalidOperationException("BeginMessageBoxClosed called from uipWindow instance that is not controlled by device window factory"));
                    return;
                }

                entry.MessageBoxes.Remove(messgaeBoxWindowHandle);

                AdjustWindowsAfterDialogWasClosed(messgaeBoxWindowHandle);

                asyncResult.ReportCompletion(false);
            }));

            return asyncResult;
        }

        /// <summary>
        /// Same preconditions as EndMessageBoxOpened: UI thread and an already completed result.
        /// </summary>
        public void EndMessageBoxClosed(IAsyncResult asyncResult)
        {
            //MessageBox callbacks are implemented in this class, since we can track MessageBoxes 
            //z-order only if they are running on UI thread

            _dispatcher.VerifyAccess();

            var manualAsyncResult = (ManualAsyncResult<bool>)asyncResult;
            if (!manualAsyncResult.IsCompleted)
            {
                throw new InvalidOperationException("It is illegal to wait for the BeginShowMessageBox() asynchronous operation completion on UI thread.");
            }

            var result = manualAsyncResult.Result;
        }

        /// <summary>
        /// Shows a factory-owned message box on the UI thread. Its handle joins the modality stack
        /// before ShowDialog so the other windows are disabled at once. The ShowDialog callback
        /// pops the handle and then completes the result with the user's choice, so
        /// EndShowMessageBox may be called only after the AsyncCallback has fired.
        /// </summary>
        public virtual IAsyncResult BeginShowMessageBox(MessageBoxKind kind, MessageBoxImage icon,
            MessageBoxButton buttons, IEditContext editContextOfInvokingWindow, object[] args,
            AsyncCallback asyncCallback, object asyncState)
        {
            _dispatcher.VerifyAccess();

            var asyncResult = new ManualAsyncResult<MessageBoxResult>(asyncCallback, asyncState);

            var messageBoxText = GetMessageBoxText(kind, args);

            var messageBox = MessageBoxView.CreateMessageBox(_captionOfMessageBox, messageBoxText, icon, buttons, MessageBoxResult.None, _currentCulture, mb => { });

            AdjustWindowsBeforeDialogIsOpened(messageBox.Handle);
            messageBox.ShowDialog((result) =>
            {
                AdjustWindowsAfterDialogWasClosed(messageBox.Handle);

                asyncResult.ReportCompletion(result);
            });

            return asyncResult;
        }

        public MessageBoxResult EndShowMessageBox(IAsyncResult asyncResult)
        {
            _dispatcher.VerifyAccess();

            var manualAsyncResult = (ManualAsyncResult<MessageBoxResult>)asyncResult;
            if (!manualAsyncResult.IsCompleted)
            {
                throw new InvalidOperationException("It is illegal to wait for the BeginShowMessageBox() asynchronous operation completion on UI thread.");
            }

            return manualAsyncResult.Result;
        }

        /// <summary>
        /// Returns OK without showing anything; a derived class can override it to display a real
        /// box.
        /// </summary>
        public virtual MessageBoxResult ShowMessageBox(string title, string caption, MessageBoxImage icon, MessageBoxButton buttons)
        {
            return MessageBoxResult.OK;
        }
        #endregion

        #region Import and Export File Dialog Callbacks

        /// <summary>
        /// Creates the import dialog on the UI thread and registers it under the owning UIP
        /// window's entry. That entry's Dispose closes the dialog if the UIP window closes first.
        /// An owner that is not registered fails the result.
        /// </summary>
        public IAsyncResult BeginCreateImportFileDialog(IRemoteUipWindow owner, string suggestedFileName, string filter, int suggestedFilterIndex, AsyncCallback callback, object asyncState)
        {
            //File dialog callbacks are implemented in this class, since we can track message boxes 
            //z-ordering only if they are running on UI thread

            var asyncResult = new ManualAsyncResult<IFileDialog>(callback, asyncState);
            _dispatcher.BeginInvoke(new Action(() =>
            {
                var entry = _uipWindows.FirstOrDefault(x => x.UipWindow == owner);
                if (entry == null)
                {
                    asyncResult.ReportFailure(new InvalidOperationException(
                        "BeginCreateImportFileDialog called from uipWindow instance that is not controlled by device window factory"));
                    return;
                }

                var fileDialog = new ImportFileDialog(suggestedFileName, filter, suggestedFilterIndex, owner, this,
                    _dispatcher);
                entry.FileDialogs.Add(fileDialog);

                asyncResult.ReportCompletion(fileDialog);
            }));

            return asyncResult;
        }

        /// <summary>
        /// Off the UI thread this blocks on AsyncWaitHandle until the dispatcher has run the queued
        /// creation. On the UI thread it is allowed only once the result has already completed.
        /// </summary>
        public IFileDialog EndCreateImportFileDialog(IAsyncResult asyncResult)
        {
            var manualAsyncResult = (ManualAsyncResult<IFileDialog>)asyncResult;
            if (!manualAsyncResult.IsCompleted && _dispatcher.CheckAccess())
            {
                //It is prohibited to wait for the file dialog to be created on the same thread, since this will freeze the UI and lead to deadlock
                //1. UIP performs some action
                //2. device view model validates pre/post edit action of parameter
                //3. device view model creates file dialog and to get action parameters
                //4. file dialog sends this callback
                throw new InvalidOperationException("It is illegal to wait for the completion of a ImportFileDialog creation on UI thread.");
            }
            manualAsyncResult.AsyncWaitHandle.WaitOne();
            return manualAsyncResult.Result;
        }

        /// <summary>
        /// Same as BeginCreateImportFileDialog, but builds an ExportFileDialog.
        /// </summary>
        public IAsyncResult BeginCreateExportFileDialog(IRemoteUipWindow owner, string suggestedFileName, string filter, int suggestedFilterIndex, AsyncCallback callback, object asyncState)
        {
            //File dialog callbacks are implemented in this class, since we can track message boxes 
            //z-ordering only if they are running on UI thread

            var asyncResult = new ManualAsyncResult<IFileDialog>(callback, asyncState);
            _dispatcher.BeginInvoke(new Action(() =>
            {
                var entry = _uipWindows.FirstOrDefault(x => x.UipWindow == owner);
                if (entry == null)
                {
                    asyncResult.ReportFailure(new InvalidOperationException("BeginCreateExportFileDialog called from uipWindow instance that is not controlled by device window factory"));
                    return;
                }

                var fileDialog = new ExportFileDialog(suggestedFileName, filter, suggestedFilterIndex, owner, this, _dispatcher);
                entry.FileDialogs.Add(fileDialog);

                asyncResult.ReportCompletion(fileDialog);
            }));

            return asyncResult;
        }

        /// <summary>
        /// Waiting rules match EndCreateImportFileDialog: block off the UI thread, throw on it
        /// while the result is pending.
        /// </summary>
        public IFileDialog EndCreateExportFileDialog(IAsyncResult asyncResult)
        {
            var manualAsyncResult = (ManualAsyncResult<IFileDialog>)asyncResult;
            if (!manualAsyncResult.IsCompleted && _dispatcher.CheckAccess())
            {
                //It is prohibited to wait for the file dialog to be created on the same thread, since this will freeze the UI and lead to deadlock
                //1. UIP performs some action
                //2. device view model validates pre/post edit action of parameter
                //3. device view model creates file dialog and to get action parameters
                //4. file dialog sends this callback
                throw new InvalidOperationException("It is illegal to wait for the completion of a ImportFileDialog creation on UI thread.");
            }
            manualAsyncResult.AsyncWaitHandle.WaitOne();
            return manualAsyncResult.Result;
        }

        #endregion

        #endregion

        #region Implementation

        /// <summary>
        /// Pushing the dialog makes it the last, and so the only enabled, stack entry; earlier
        /// dialogs and all non-modal windows become disabled and chained beneath it.
        /// </summary>
        internal void AdjustWindowsBeforeDialogIsOpened(IntPtr dialogHandle)
        {
            _modalityStack.Add(new Win32Window(dialogHandle, this));
            UpdateModalityStateOfAllWindows();
        }

        /// <summary>
        /// Removes the closed dialog if it is present, then prunes stack entries whose handle no
        /// longer names a window, such as a dialog destroyed without a close callback. A stale
        /// entry left at the top would otherwise stay the only enabled window.
        /// </summary>
        internal void AdjustWindowsAfterDialogWasClosed(IntPtr dialogHandle)
        {
            var entry = _modalityStack.FirstOrDefault(a => a.Handle == dialogHandle);
            if (entry != null)
            {
                _modalityStack.Remove(entry);
            }

            // ToList takes a copy so entries can be removed from the stack while it is iterated.
            foreach (var win32Window in _modalityStack.ToList())
            {
                if (!Win32.IsWindow(new HandleRef(null, win32Window.Handle)))
                {
                    _modalityStack.Remove(win32Window);
                }
            }
            UpdateModalityStateOfAllWindows();
        }

        /// <summary>
        /// Rebuilds owner and enabled state from scratch each time. With an empty stack, every
        /// non-modal window loses its owner and is enabled. Otherwise, for non-modal windows [A,B]
        /// sorted bottom to top and a stack [D1,D2], the sequence A,B,D1,D2 makes D2 owned by D1,
        /// D1 by B and B by A; D2 is enabled, and A, B and D1 are disabled.
        /// </summary>
        internal void UpdateModalityStateOfAllWindows()
        {
            var nonModalWindows = GetNonModalWindows().ToList();

            if (_modalityStack.Count == 0)
            {
                foreach (var win32Window in nonModalWindows)
                {
                    win32Window.SetOwner(null);
                    win32Window.Enable(true);
                }

                return;
            }


            // Union also removes duplicate handles through the handle-based Equals and GetHashCode
            // of Win32Window.
            SetOwner(nonModalWindows.Union(_modalityStack));

            _modalityStack.Last().Enable(true);

            // Take(Count - 1) leaves out the newest dialog, the one enabled just above.
            foreach (var win32Window in nonModalWindows.Union(_modalityStack.Take(_modalityStack.Count - 1)))
            {
                win32Window.Enable(false);
            }
        }

        /// <summary>
        /// Walks the sequence from its end, so each window is owned by the window that comes before
        /// it in the input. The first input element is never given an owner here. The input is
        /// assumed to be non-empty, which the caller ensures because the modality stack is not
        /// empty.
        /// </summary>
        private void SetOwner(IEnumerable<Win32Window> windows)
        {
            var enumerator = windows.Reverse().GetEnumerator();

            enumerator.MoveNext();

            var parent = enumerator.Current;

            while (enumerator.MoveNext())
            {
                var child = enumerator.Current;
                parent.SetOwner(child.Handle);
                parent = child;
            }
        }

        /// <summary>
        /// Combines this thread's visible, activatable windows with the handles of every tracked
        /// UIP window, drops those already in the modality stack, and returns them sorted from
        /// bottom to top of the z-order.
        /// </summary>
        private IEnumerable<Win32Window> GetNonModalWindows()
        {
            var win32WindowsOpenedByUiThread = GetWin32WindowsOpenedByUiThread();

            win32WindowsOpenedByUiThread.AddRange(_uipWindows.Select(entry => new Win32Window(entry.UipWindow.WindowHandle, this)));

            var nonModalWindows = win32WindowsOpenedByUiThread.Where(win32Window => !_modalityStack.Contains(win32Window)).ToList();

            return SortWindowsByZOrder(nonModalWindows);
        }

        /// <summary>
        /// Called when a file dialog goes away, so the owning entry's Dispose does not try to close
        /// it a second time.
        /// </summary>
        internal void RemoveFileDialog(IRemoteUipWindow owner, FileDialog fileDialog)
        {
            var entry = _uipWindows.FirstOrDefault(x => x.UipWindow == owner);
            entry.FileDialogs.Remove(fileDialog);
        }

        /// <summary>
        /// Looks up the format string, then formats it. If formatting throws, for example when the
        /// resource has {0} but no args were passed, the unformatted text is returned instead of
        /// failing the message box.
        /// </summary>
        internal string GetFormattedString(string formatStringResourceName, params object[] args)
        {
            var formatString = GetFormatString(formatStringResourceName);
            try
            {
                return String.Format(formatString, args);
            }
            catch (Exception)
            {
                return formatString;
            }
        }

        /// <summary>
        /// Tracing is optional: with no trace object the message is dropped.
        /// </summary>
        internal void Trace(TraceEventTypes traceEventTypes, string message)
        {
            _trace?.TraceEvent(traceEventTypes, string.Empty, message);
        }

        /// <summary>
        /// Maps each message kind to its resource key. Only some kinds pass args for placeholders.
        /// An unlisted kind throws ArgumentOutOfRangeException, which BeginShowMessageBox lets
        /// escape to its caller.
        /// </summary>
        protected string GetMessageBoxText(MessageBoxKind kind, object[] args)
        {
            switch (kind)
            {
                case MessageBoxKind.FailedToAcquireLock:
                    return GetFormattedString("RES_FAILEDTOLOCKDEVICE");
                case MessageBoxKind.UipCouldNotCloseProperly:
                    return GetFormattedString("RES_FAILEDTOCLOSEUIP");
                case MessageBoxKind.FailedToModifyParameter:
                    return GetFormattedString("RES_FAILEDTOMODIFYPARAMETER", args);
                case MessageBoxKind.PreEditActionOfParameterFailed:
                    return GetFormattedString("RES_PARAMETERPREEDITACTIONFAILED", args);
                case MessageBoxKind.PostEditActionOfParameterFailed:
                    return GetFormattedString("RES_PARAMETERPOSTEDITACTIONFAILED", args);
                case MessageBoxKind.FailedToModifyWaveform:
                    return GetFormattedString("RES_FAILEDTOMODIFYWAVEFORM", args);
                case MessageBoxKind.FailedToWriteZoomingValues:
                    return GetFormattedString("RES_FAILEDTOMODIFYZOOMINGVALUES", args);
                case MessageBoxKind.FailedToInitializeMenu:
                    return GetFormattedString("RES_FAILEDTOINITIALIZEMENU", args);
                case MessageBoxKind.FailedToCreateEddWindow:
                    return GetFormattedString("RES_FAILEDTOCREATEEDDWINDOW");
                case MessageBoxKind.FileOverwirtePrompt:
                    return GetFormattedString("RES_FILEOVERRITEPROMPT", args);
                default:
                    throw new ArgumentOutOfRangeException(nameof(kind));
            }
        }

        /// <summary>
        /// A missing resource returns null, which becomes the key itself; a lookup exception is
        /// traced and the key is returned. Either way the caller gets text to show.
        /// </summary>
        private string GetFormatString(string resourceKey)
        {
            try
            {
                return _resourceManager.GetString(resourceKey, _currentCulture) ?? resourceKey;
            }
            catch (Exception ex)
            {
                Trace(TraceEventTypes.Error,
                    $"Failed to get resource string. Key={resourceKey}, Culture={_currentCulture}, Exception={ex}");
                return resourceKey;
            }
        }

        /// <summary>
        /// Must run on the UI thread: it enumerates the windows of the calling thread, which is
        /// only the UI thread when called from the dispatcher. No-activate, destroyed and hidden
        /// windows are skipped. Each callback returns true, so enumeration covers every window of
        /// the thread.
        /// </summary>
        private List<Win32Window> GetWin32WindowsOpenedByUiThread()
        {
            var uiDeviceThreadId = Win32.GetCurrentThreadId();
            var win32WindowsOpenedbyUiThread = new List<Win32Window>();

            Win32.EnumThreadWindows(uiDeviceThreadId, (hWnd, param) =>
            {
                if ((Win32.GetWindowLong(hWnd, Win32.GWL_EXSTYLE) & WsExNoActivate) == WsExNoActivate)
                {
                    return true;
                }

                if (!Win32.IsWindow(new HandleRef(null, hWnd)))
                {
                    return true;
                }

                if (!Win32.IsWindowVisible(new HandleRef(null, hWnd)))
                {
                    return true;
                }

                var win32Window = new Win32Window(hWnd, this);
                win32WindowsOpenedbyUiThread.Add(win32Window);
                return true;
            }, IntPtr.Zero);

            return win32WindowsOpenedbyUiThread;
        }

        /// <summary>
        /// Walks top-level windows from the topmost downward with GW_HWNDNEXT and pushes each match
        /// onto a stack. Stack.ToList yields the last pushed first, so the result runs from bottom
        /// to top. For a z-order X,A,Y,B the result is [B,A]. The walk stops early once every
        /// window is found; a window never found in the walk is left out.
        /// </summary>
        private IEnumerable<Win32Window> SortWindowsByZOrder(IEnumerable<Win32Window> windows)
        {
            var windowsExplicitelySorted = new Stack<Win32Window>();

            var willBeUnsortedWindows = windows.ToList();

            var handle = Win32.GetTopWindow(IntPtr.Zero);

            do
            {
                var window = willBeUnsortedWindows.FirstOrDefault(a => a.Handle == handle);
                if (window != null)
                {
                    willBeUnsortedWindows.Remove(window);
                    windowsExplicitelySorted.Push(window);
                }

                handle = Win32.GetWindow(handle, Win32.GW_HWNDNEXT);
            } while (handle != IntPtr.Zero && willBeUnsortedWindows.Any());

            return windowsExplicitelySorted.ToList();
        }

        /// <summary>
        /// Bookkeeping for one remote UIP window: the message-box handles and file dialogs opened
        /// on its behalf, so they can be closed and removed from the modality stack along with it.
        /// </summary>
        private class RemoteUipWindowEntry : IDisposable
        {
            private readonly DeviceWindowFactory _deviceWindowFactory;

            public RemoteUipWindowEntry(IRemoteUipWindow remoteUipWindow, DeviceWindowFactory deviceWindowFactory)
            {
                UipWindow = remoteUipWindow;
                MessageBoxes = new List<IntPtr>();
                FileDialogs = new List<FileDialog>();
                _deviceWindowFactory = deviceWindowFactory;
            }

            public IRemoteUipWindow UipWindow { get; }

            public List<IntPtr> MessageBoxes { get; }

            public List<FileDialog> FileDialogs { get; }

            #region Implementation of IDisposable

            /// <summary>
            /// Closes each file dialog, then removes the file-dialog and message-box handles from
            /// the factory's modality stack, then clears both lists. It does not call
            /// UpdateModalityStateOfAllWindows; BeginUipWindowClosed does that afterwards.
            /// </summary>
            public void Dispose()
            {
                foreach (var fileDialog in FileDialogs)
                {
                    fileDialog.Close();
                }
                foreach (var handle in FileDialogs.Select(x => x.Handle).Concat(MessageBoxes))
                {
                    var messageBox = _deviceWindowFactory._modalityStack.FirstOrDefault(x => x.Handle == handle);
                    if (messageBox != null)
                    {
                        _deviceWindowFactory._modalityStack.Remove(messageBox);
                    }
                }
                FileDialogs.Clear();
                MessageBoxes.Clear();
            }

            #endregion
        }

        public string CaptionOfMessageBox => _captionOfMessageBox;

        #endregion

        #region Data Members

        /// <summary>
        /// Remote UIP windows registered by BeginUipWindowOpened and removed by
        /// BeginUipWindowClosed.
        /// </summary>
        private readonly List<RemoteUipWindowEntry> _uipWindows = new List<RemoteUipWindowEntry>();
        /// <summary>
        /// Dialogs and message boxes in the order they were opened; the last entry is the active
        /// dialog and the only one left enabled.
        /// </summary>
        private readonly List<Win32Window> _modalityStack = new List<Win32Window>();
        private readonly ResourceManager _resourceManager;
        private readonly EditContextProvider _editContextProvider;
        private readonly CultureInfo _currentCulture;
        private readonly Dispatcher _dispatcher;
        private readonly string _captionOfMessageBox;
        private readonly ITrace _trace;

        #endregion

        #region Ctor

        /// <summary>
        /// Must be constructed on the UI thread, because the current dispatcher is captured and all
        /// thread checks use it. A null culture falls back to CurrentUICulture, and the resource
        /// set is chosen once from that culture.
        /// </summary>
        public DeviceWindowFactory(EditContextProvider editContextProvider, ITrace trace, string captionOfMessageBox, CultureInfo currentCulture = null)
        {
            _editContextProvider = editContextProvider;
            _trace = trace;
            _captionOfMessageBox = captionOfMessageBox;
            _currentCulture = currentCulture ?? CultureInfo.CurrentUICulture;
            _resourceManager = GetResourceManger(_currentCulture);
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Chooses a resource base name by exact culture name; any culture not listed, such as
        /// en-GB or de-AT, falls back to the English set.
        /// </summary>
        private ResourceManager GetResourceManger(CultureInfo culture)
        {
            var assembly = typeof(DeviceWindowFactory).Assembly;

            switch (culture.Name)
            {
                case "en-US":
                    return new ResourceManager("Fdi.Ui.Resources.Resources-EN", assembly);
                case "ru-RU":
                    return new ResourceManager("Fdi.Ui.Resources.Resources-RU", assembly);
                case "zh-CN":
                    return new ResourceManager("Fdi.Ui.Resources.Resources-ZH", assembly);
                case "fr-FR":
                    return new ResourceManager("Fdi.Ui.Resources.Resources-FR", assembly);
                case "de-DE":
                    return new ResourceManager("Fdi.Ui.Resources.Resources-DE", assembly);
                case "ja-JP":
                    return new ResourceManager("Fdi.Ui.Resources.Resources-JA", assembly);
                case "es-ES":
                    return new ResourceManager("Fdi.Ui.Resources.Resources-ES", assembly);
                case "it-IT":
                    return new ResourceManager("Fdi.Ui.Resources.Resources-IT", assembly);
                default:
                    return new ResourceManager("Fdi.Ui.Resources.Resources-EN", assembly);
            }
        }

        /// <summary>
        /// For MinimumColumnWidth 200, MaximumGroupNesting 3, HorizontalSpaceOfGroupFrame 10,
        /// MinimumVisibleColumnCount 2 and Gutter 5: per column 200+3*10=230, content
        /// 2*230+10+3*5=485, and adding frame and scrollbar gives 525.
        /// </summary>
        private static double CalculateWindowWidthFromLayoutSettings(UidLayoutSettings layoutSettings)
        {
            // visible column total width: (nestingGroupFrame * columnCount) + (columnWidth * columnCount)
            var gutter = layoutSettings.HorizontalSpaceOfGroupFrame;
            var projectedWidthPerColumn = layoutSettings.MinimumColumnWidth + (layoutSettings.MaximumGroupNesting * layoutSettings.HorizontalSpaceOfGroupFrame);
            var columnContentWidth = (layoutSettings.MinimumVisibleColumnCount * projectedWidthPerColumn) + gutter +
                                     ((layoutSettings.MinimumVisibleColumnCount + 1) * layoutSettings.Gutter);

            return columnContentWidth + WidthOfWindowFrame + WidthOfVerticalScrollbar;
        }
        /// <summary>
        /// For HeightUnit 20, GapBetweenColumnItems 4 and 15 rows: (20+4)*15=360, plus the 20
        /// scrollbar and 40 frame allowances gives 420.
        /// </summary>
        private static double CalculateWindowHeightFromLayoutSettings(UidLayoutSettings layoutSettings,
            double numberOfRowItems)
        {
            var columnHeight = (layoutSettings.HeightUnit + layoutSettings.GapBetweenColumnItems) * numberOfRowItems;

            return columnHeight + HeightOfHorizontalScrollbar + HeightOfWindowFrame;
        }
        #endregion
    }
}
