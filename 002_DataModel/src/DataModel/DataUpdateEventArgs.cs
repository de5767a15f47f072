namespace Fdi.Ui.DataModel
{
    /// <summary>
    /// Kind of params the chenged data for a single parameter.
    /// </summary>
    internal class DataUpdateEventArgs : System.EventArgs
    {
        /// <summary>
        /// Carries one parameter's update as node path, value and status code. Setters are private
        /// and assigned only here, so each instance stays fixed after construction.
        /// </summary>
        internal DataUpdateEventArgs(string nodepath, uFDI.Infrastructure.Datatypes.DataValue value, uFDI.Infrastructure.DeviceAccess.StatusCode statusCode)
        {
            Nodepath = nodepath;
            Value = value;
            StatusCode = statusCode;
        }

        /// <summary>
        /// Gets the <see cref="Value"/>.
        /// </summary>
        internal uFDI.Infrastructure.Datatypes.DataValue Value { get; private set; }

        internal uFDI.Infrastructure.DeviceAccess.StatusCode StatusCode { get; private set; }

        /// <summary>
        /// Gets the nodePath
        /// </summary>
        internal string Nodepath { get; private set; }
    }
}
