namespace Fdi.Ui
{
    /// <summary>
    /// conversion from UI side to Client/Host side
    /// </summary>
    /// <remarks>
    /// UIP and Dialog implement this interface.
    /// Client can operate on the EDD via the UIP,
    /// and the Dialog may not be able to close alone.
    /// 
    /// Therefore this is added for generalization. Because we cannot extend from the UIP,
    /// but need the close functionality in the dialog.
    /// </remarks>
    public interface IDeviceWindowBase
    {
        string Title { get; set; }

        object ToolTip { get; set; }


        bool Activate();

        /// <summary>
        /// Closing follows the IAsyncResult pattern; EndClose takes the object returned by
        /// BeginClose, so a dialog that cannot close alone can finish later.
        /// </summary>
        System.IAsyncResult BeginClose(System.AsyncCallback callback, object asyncState);
        void EndClose(System.IAsyncResult asyncResult);


        event System.EventHandler Closed;
    }
}
