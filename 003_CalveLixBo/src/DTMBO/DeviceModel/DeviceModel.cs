/*
 * Declares an internal parameterless void delegate for callback or event signatures.
 */
namespace CALVELIX.Bo.DTMBO.DeviceModel
{
    internal delegate void DeviceModelInitialized();
}
