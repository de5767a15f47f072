namespace Fdi.Ui.DataModel
{
    using StatusCode = uFDI.Infrastructure.DeviceAccess.StatusCode;

    /// <summary>
    /// The status codes of a data item that the view models compare its raw status with.
    /// </summary>
    internal enum DataItemStatus : uint
    {
        /// <summary>
        /// Has the same numeric value as StatusCode.GoodEdited, so a raw status cast to uint can be
        /// compared with it.
        /// </summary>
        Modified = StatusCode.GoodEdited,
    }
}
