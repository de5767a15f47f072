using uFDI.Infrastructure.DeviceAccess;
using Fdi.Ui.DataModel;
using Fdi.Ui.Common;

namespace Fdi.Ui.Common.Utilities
{
    using StatusCode = uFDI.Infrastructure.DeviceAccess.StatusCode;

    /// <summary>
    /// This class provides extension methods add some helper functions to check
    /// upper level information in a status code.
    /// </summary>
    internal static class StatusCodeExtenssions
    {
        /// <summary>
        /// Determines whether the status is set to <see cref="StatusCode.Good"/> state.
        /// </summary>
        /// <returns><c>true</c> if this instance is <see cref="StatusCode.Good"/>; otherwise, <c>false</c>.</returns>
        public static bool IsGood(this StatusCode statusCode)
        {
            // Only these five codes count as good; any other value, including undefined enum
            // values, returns false.
            switch (statusCode)
            {
                case StatusCode.Good:
                case StatusCode.Goodlocaloverride:
                case StatusCode.Goodnotinvited:
                case StatusCode.Goodcascade:
                case StatusCode.Goodpassthroughfailed:
                    break;
                default:
                    return false;
            }

            return true;
        }


        /// <summary>
        /// Determines whether the status is set to <see cref="StatusCode.Uncertain"/> state.
        /// </summary>
        /// <returns><c>true</c> if this instance is <see cref="StatusCode.Uncertain"/>; otherwise, <c>false</c>.</returns>
        public static bool IsUncertain(this StatusCode statusCode)
        {
            // Only these ten codes count as uncertain; everything else returns false.
            switch (statusCode)
            {
                case StatusCode.Uncertain:
                case StatusCode.Uncertainlastusablevalue:
                case StatusCode.Uncertainsubstitutevalue:
                case StatusCode.Uncertaininitialvalue:
                case StatusCode.Uncertainsensornotaccurate:
                case StatusCode.Uncertainengineeringunitsexceeded:
                case StatusCode.Uncertainsubnormal:
                case StatusCode.Uncertainforced:
                case StatusCode.Uncertaincommfailurewithlastusablevalue:
                case StatusCode.Uncertainsensorconversionnotaccurate:
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether the status is neither good nor uncertain.
        /// </summary>
        /// <returns><c>true</c> if this instance is neither good nor uncertain; otherwise, <c>false</c>.</returns>
        public static bool IsBad(this StatusCode statusCode)
        {
            // Bad is the remainder: a code listed in neither switch, such as a newly added enum
            // member, is reported as bad until it is added to one of the lists.
            return !IsGood(statusCode) && !IsUncertain(statusCode);
        }
    }
}
