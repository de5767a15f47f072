/*
 * Declares an internal void delegate that takes a sender object and a PackageInfo.
 */
using uFdiDtm.Common;

namespace CALVELIX.Bo.DTMBO.Jobs
{
    internal delegate void DeviceInitialized(object sender, PackageInfo packageInfo);
}
