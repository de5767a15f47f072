using System;

namespace Fdi.Ui
{
    /// <summary>
    /// Provide data for <see cref="IDefaultUipManagerClientSite.UipCreated"/> event.
    /// </summary>
    public class UipCreatedEventArgs : EventArgs
    {
        private readonly IUipInfo _uipInfo;

        /// <summary>
        /// Creates a new instance of <see cref="UipCreatedEventArgs"/> with specified <see cref="IUipInfo"/>.
        /// </summary>
        /// <param name="uipInfo">The newly created uip information.</param>
        public UipCreatedEventArgs(IUipInfo uipInfo)
        {
            // A null uip info is rejected here, so handlers of the event can read UipInfo without
            // checking for null.
            if (uipInfo == null)
            {
                throw new ArgumentNullException("uipInfo");
            }
            this._uipInfo = uipInfo;
        }

        /// <summary>
        /// Gets the uip information.
        /// </summary>
        public IUipInfo UipInfo { get { return this._uipInfo; } }
    }
}
