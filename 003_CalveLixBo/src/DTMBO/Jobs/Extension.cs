using uDTM.DataTypes;
using uFDI.Infrastructure.Datatypes;

namespace CALVELIX.Bo.DTMBO.Jobs
{
    public static class Extension
    {
        /// <summary>
        /// The FDT data type a DTM variable of a value of this FDI data type carries.
        /// Kinds a DTM variable does not carry (booleans, enumerations, arrays, ranges, units, images) are local enumerators, which are left out.
        /// </summary>
        public static FdtDataType GetFdtDataType(this DataType dataType)
        {
            switch (dataType)
            {
                case DataType.Float:
                    return FdtDataType.FloatingPoint32;
                case DataType.Double:
                    return FdtDataType.FloatingPoint64;
                case DataType.SByte:
                case DataType.Short:
                case DataType.Int:
                case DataType.Long:
                    return FdtDataType.SignedInteger;
                case DataType.Byte:
                case DataType.UShort:
                case DataType.UInt:
                case DataType.ULong:
                    return FdtDataType.UnsignedInteger;
                case DataType.String:
                    return FdtDataType.VisibleString;
                case DataType.DateTime:
                    return FdtDataType.DateAndTime;
                case DataType.TimeSpan:
                    return FdtDataType.TimeDuration;
                case DataType.Binary:
                    return FdtDataType.OctetString;
                default:
                    return FdtDataType.LocalEnumerator;
            }
        }
    }
}
