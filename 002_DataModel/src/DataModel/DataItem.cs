using System;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.DeviceAccess;

namespace Fdi.Ui.DataModel
{
    using StatusCode = uFDI.Infrastructure.DeviceAccess.StatusCode;
    /// <summary>
    /// Stores the data value and other related property for the node path.
    /// </summary>
    internal sealed class DataItem
    {
        #region Private data members

        private EventHandler<DataUpdateEventArgs> _dataUpdatedEventHandler;
        private DataValue _serverValue;
        private bool _dataUpdateRecevied;

        #endregion

        #region Constructor

        /// <summary>
        /// RefCount starts at 1 because the store creates a DataItem only for its first user.
        /// StatusCode stays UncertainInitialValue until the server reports a value or a failed
        /// subscribe result.
        /// </summary>
        internal DataItem(string nodePath)
        {
            NodePath = nodePath;
            StatusCode = StatusCode.UncertainInitialValue;
            RefCount = 1;
        }

        #endregion

        #region Properties

        /// <summary>
        /// NodePath for which this dataItem holds data.
        /// </summary>
        internal string NodePath { get; private set; }

        /// <summary>
        /// No. of controls that are using the dataitem. This is used for clean up when the 
        /// count become 0.
        /// </summary>
        internal int RefCount { get; set; }

        /// <summary>
        /// This is the statuscode that the server returned the last time when it updated the value 
        /// of the dataitem.
        /// </summary>
        internal StatusCode StatusCode { get; set; }

        /// <summary>
        /// Event raised when the values in the data item are changed by the server.
        /// </summary>
        internal event EventHandler<DataUpdateEventArgs> DataUpdated
        {
            // A handler added after a server update gets the last value and status right away, so
            // it does not wait for the next change. Only the new handler is called; existing ones
            // are not notified again.
            add
            {
                _dataUpdatedEventHandler += value;
                if (_dataUpdateRecevied)
                {
                    value(this, new DataUpdateEventArgs(NodePath, _serverValue, StatusCode));
                }
            }
            remove
            {
                if (_dataUpdatedEventHandler != null)
                {
                    _dataUpdatedEventHandler -= value;
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// This method is called from the DataItemManager to update the value of the data item
        /// in the transaction.
        /// </summary>
        /// <param name="value">Value of the read results</param>
        /// <param name="statusCode">Status Code of the datavalue in the read result</param>
        internal void ValueUpdatedByServer(DataValue value, StatusCode statusCode)
        {
            // Value cannot be NULL guaranteed. If NULL previous check in the the DataItemManager
            // will take care of such case.
            _dataUpdateRecevied = true;
            // State is stored before handlers run, so a handler that subscribes from inside the
            // callback has the new value replayed to it.
            StatusCode = statusCode;
            _serverValue = value;

            if (_dataUpdatedEventHandler != null)
            {
                _dataUpdatedEventHandler(this, new DataUpdateEventArgs(NodePath, _serverValue, statusCode));
            }
        }

        #endregion
    }
}
