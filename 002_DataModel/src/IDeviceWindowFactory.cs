using System.Windows.Threading;
using Fdi.Ui.DataModel;

namespace Fdi.Ui
{
    /// <summary>
    /// Host-side window factory. Every operation is a Begin/End pair, and each End takes the token
    /// returned by its own Begin.
    /// </summary>
    public interface IDeviceWindowFactory
    {
        /// <summary>
        /// DeviceInstanceUiManager adopts this dispatcher as its own. It must be constructed on
        /// this dispatcher's thread, and it posts all of its work here.
        /// </summary>
        Dispatcher Dispatcher { get; }

        /// <summary>
        /// Settable, so the overlay handlers can be installed or replaced after the factory exists.
        /// </summary>
        OverlayEventHandler OverlayEventHandlerCallback { get; set; }

        OverlayPopupHandler OverlayPopupHandlerCallback { get; set; }



        /// <summary>
        /// Launches the asynchronous process of getting a complete EDD window ready. May include kicking off online monitoring, initialize the instance.
        /// </summary>
        /// <param name="editContextOfInvokingWindow">The edit context to display in the panel</param>
        /// <param name="layoutSettings">FDI layout specifications</param>
        /// <param name="asyncCallback">Callback invoked when the window structure is ready</param>
        /// <param name="asyncState">The state object offered by caller.</param>
        /// <returns>A token to be used for completion via <seealso cref="EndCreateEddWindow"/>.</returns>
        System.IAsyncResult BeginCreateEddWindow(IEditContext editContextOfInvokingWindow,
                                               UidLayoutSettings layoutSettings,
                                               System.AsyncCallback asyncCallback, object asyncState);


        /// <summary>
        /// Completes an Async operation launched by <see cref="BeginCreateEddWindow"/>
        /// </summary>
        /// <param name="asyncResult"></param>
        /// <returns></returns>
        IEddWindow EndCreateEddWindow(System.IAsyncResult asyncResult);




        /// <summary>
        /// Launches the asynchronous process of getting a complete EDD dialog ready. May include kicking off online monitoring, initialize the instance.
        /// </summary>
        /// <param name="editContextOfInvokingWindow">The edit context of the invoking window</param>
        /// <param name="layoutSettings">FDI layout specifications</param>
        /// <param name="asyncCallback">Callback invoked when the window structure is ready</param>
        /// <param name="asyncState">The state object offered by caller.</param>
        /// <returns>A token to be used for completion via <seealso cref="EndCreateEddDialog"/>.</returns>
        System.IAsyncResult BeginCreateEddDialog(IEditContext editContextOfInvokingWindow,
                                               UidLayoutSettings layoutSettings,
                                               System.AsyncCallback asyncCallback, object asyncState);


        /// <summary>
        /// Completes an Async operation launched by <see cref="BeginCreateEddDialog"/>
        /// </summary>
        /// <param name="asyncResult"></param>
        /// <returns></returns>
        IEddDialog EndCreateEddDialog(System.IAsyncResult asyncResult);


        /// <summary>
        /// DeviceInstanceUiManager passes a new control here that is not yet linked to a pending
        /// action. The link is made only after EndCreatePendingActionDialog returns a non-null
        /// dialog. The manager re-posts the callback to its dispatcher, so the callback may arrive
        /// on any thread.
        /// </summary>
        System.IAsyncResult BeginCreatePendingActionDialog(IPendingActionControl pendingActionControl, IEditContext editContextOfInvokingWindow,
                                               UidLayoutSettings layoutSettings,
                                               System.AsyncCallback asyncCallback, object asyncState);

        /// <summary>
        /// Completes an Async operation launched by <see cref="BeginCreatePendingActionDialog"/>
        /// </summary>
        /// <param name="asyncResult"></param>
        /// <returns></returns>
        IPendingActionDialog EndCreatePendingActionDialog(System.IAsyncResult asyncResult);

        /// <summary>
        /// Begins signaling a device-specific dialog that was just opened
        /// </summary>
        /// <param name="uipWindow">The window that was opened</param>
        /// <param name="asyncCallback">A callback to be invoked when completed, or NULL if not required</param>
        /// <param name="asyncState">Needed by the asyncCallback</param>
        /// <returns>async token to <see cref="EndUipWindowOpened"/>.</returns>
        System.IAsyncResult BeginUipWindowOpened(IRemoteUipWindow uipWindow, System.AsyncCallback asyncCallback, object asyncState);

        /// <summary>
        /// Completes an operation launched with <see cref="BeginUipWindowOpened"/>
        /// </summary>
        /// <param name="asyncResult">The async token as obtained from <see cref="BeginUipWindowOpened"/></param>
        void EndUipWindowOpened(System.IAsyncResult asyncResult);



        /// <summary>
        /// Begins signaling a device-specific dialog that was just closed
        /// </summary>
        /// <param name="uipWindow">The window that was closed</param>
        /// <param name="asyncCallback">A callback to be invoked when completed, or NULL if not required</param>
        /// <param name="asyncState">Needed by the asyncCallback</param>
        /// <returns>async token to <see cref="EndUipWindowClosed"/>.</returns>
        System.IAsyncResult BeginUipWindowClosed(IRemoteUipWindow uipWindow, System.AsyncCallback asyncCallback, object asyncState);

        /// <summary>
        /// Completes an operation launched with <see cref="BeginUipWindowClosed"/>
        /// </summary>
        /// <param name="asyncResult">The async token as obtained from <see cref="BeginUipWindowClosed"/></param>
        void EndUipWindowClosed(System.IAsyncResult asyncResult);



        /// <summary>
        /// Async operation to release gui locks owned.
        /// </summary>
        /// <param name="messageBoxWindowHandle">a window handle owned by the calling thread.</param>
        /// <param name="owner">null, if no owner</param>
        /// <param name="asyncCallback"></param>
        /// <param name="asyncState"></param>
        /// <returns></returns>
        System.IAsyncResult BeginMessageBoxOpened(System.IntPtr messageBoxWindowHandle, IRemoteUipWindow owner, System.AsyncCallback asyncCallback, object asyncState);

        /// <summary>
        /// Async operation to release gui locks owned.
        /// </summary>
        /// <param name="asyncResult"></param>
        void EndMessageBoxOpened(System.IAsyncResult asyncResult);



        /// <summary>
        /// Async operation to release gui locks owned.
        /// </summary>
        /// <param name="messageBoxWindowHandle">a window handle owned by the calling thread.</param>
        /// <param name="owner">null, if no owner</param>
        /// <param name="asyncCallback"></param>
        /// <param name="asyncState"></param>
        /// <returns></returns>
        System.IAsyncResult BeginMessageBoxClosed(System.IntPtr messageBoxWindowHandle, IRemoteUipWindow owner, System.AsyncCallback asyncCallback, object asyncState);

        /// <summary>
        /// Async operation to release gui locks owned.
        /// </summary>
        /// <param name="asyncResult"></param>
        void EndMessageBoxClosed(System.IAsyncResult asyncResult);



        /// <summary>
        /// Asynchronous form of the message box. The text comes from kind and args rather than from
        /// a title and caption. The user's response is returned by EndShowMessageBox.
        /// </summary>
        System.IAsyncResult BeginShowMessageBox(
                MessageBoxKind kind,
                System.Windows.MessageBoxImage icon,
                System.Windows.MessageBoxButton buttons,
                IEditContext editContextOfInvokingWindow,
                object[] args,
                System.AsyncCallback asyncCallback, object asyncState);


        /// <summary>
        /// Displays the message box until dismissed by the user.
        /// </summary>
        /// <param name="title">title string to display</param>
        /// <param name="caption">caption string to display</param>
        /// <param name="icon">Additional icon to display along with the text</param>
        /// <param name="buttons">button/response configuration to display</param>
        /// <returns>The response of the user upon dismissal</returns>
        System.Windows.MessageBoxResult ShowMessageBox(string title, string caption, System.Windows.MessageBoxImage icon, System.Windows.MessageBoxButton buttons);
        /// <summary>
        /// Pairs with BeginShowMessageBox, not with the synchronous ShowMessageBox above.
        /// </summary>
        System.Windows.MessageBoxResult EndShowMessageBox(System.IAsyncResult asyncResult);


        #region Creation of File Dialogs

        /// <summary>
        /// Begins an operation to create an <see cref="IFileDialog"/> suitable for importing (=output by the caller)
        /// some kind of file.
        /// </summary>
        /// <param name="owner">The calling UIP acting as owner of referential integrity</param>
        /// <param name="suggestedFileName">The suggested name of the file to import</param>
        /// <param name="filter">a filter to offer certain file extensions or file types. Null if none.
        /// For syntax one may want to follow http://www.dotnetperls.com/openfiledialog</param>
        /// <param name="suggestedFilterIndex">Which filter to choose by default. 0 for first item. <see cref="filter"/>.</param>
        /// <param name="callback"></param>
        /// <param name="asyncState"></param>
        /// <returns></returns>
        System.IAsyncResult BeginCreateImportFileDialog(IRemoteUipWindow owner, string suggestedFileName, string filter, int suggestedFilterIndex, System.AsyncCallback callback, object asyncState);
        /// <summary>
        /// Completes BeginCreateImportFileDialog; pass the token returned by that call.
        /// </summary>
        IFileDialog EndCreateImportFileDialog(System.IAsyncResult asyncResult);

        /// <summary>
        /// Begins an operation to create an <see cref="IFileDialog"/> suitable for exporting (=input by the caller)
        /// some kind of file.
        /// </summary>
        /// <param name="owner">The calling UIP acting as owner of referential integrity</param>
        /// <param name="suggestedFileName">The suggested name of the file to export</param>
        /// <param name="filter">a filter to offer certain file extensions or file types. Null if none.
        /// For syntax one may want to follow http://www.dotnetperls.com/openfiledialog</param>
        /// <param name="suggestedFilterIndex">Which filter to choose by default. 0 for first item. <see cref="filter"/>.</param>
        /// <param name="callback"></param>
        /// <param name="asyncState"></param>
        /// <returns></returns>
        System.IAsyncResult BeginCreateExportFileDialog(IRemoteUipWindow owner, string suggestedFileName, string filter, int suggestedFilterIndex, System.AsyncCallback callback, object asyncState);
        /// <summary>
        /// Completes BeginCreateExportFileDialog; pass the token returned by that call.
        /// </summary>
        IFileDialog EndCreateExportFileDialog(System.IAsyncResult asyncResult);

        #endregion
    }
}
