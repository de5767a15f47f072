/*
 * Builds an FDI DataValue wrapper from an untyped value for a requested DataType.
 * CreateFdiDataValue dispatches to one private creator per type. The numeric, boolean and DateTime
 * creators convert through System.Convert, while the TimeSpan, Binary and String creators accept
 * only a value already of that exact type. Each path reports success as a bool, and the out value
 * is left null on failure, so callers must check the result first.
 */
using System;
using uFDI.Infrastructure.Datatypes;
using DataType = uFDI.Infrastructure.Datatypes.DataType;
namespace Fdi.Ui.Common.Utilities
{
    static class FdiDataValueConverter
    {
        /// <summary>
        /// Returns false, with dataValue null, for a DataType outside the fifteen handled cases or
        /// when the chosen creator cannot convert the value.
        /// </summary>
        internal static bool CreateFdiDataValue(object value, DataType fdiDataType, out DataValue dataValue)
        {
            // Cleared before dispatch so every failing path leaves null; the creators assign only
            // on success, which is why they take it by ref.
            dataValue = null;

            switch (fdiDataType)
            {
                case DataType.Boolean:
                    return CreateBooleanValue(value, ref dataValue);
                case DataType.Byte:
                    return CreateByteValue(value, ref dataValue);
                case DataType.SByte:
                    return CreateSByteValue(value, ref dataValue);
                case DataType.Short:
                    return CreateShortValue(value, ref dataValue);
                case DataType.UShort:
                    return CreateUShortValue(value, ref dataValue);
                case DataType.Int:
                    return CreateIntValue(value, ref dataValue);
                case DataType.UInt:
                    return CreateUIntValue(value, ref dataValue);
                case DataType.Long:
                    return CreateLongValue(value, ref dataValue);
                case DataType.ULong:
                    return CreateULongValue(value, ref dataValue);
                case DataType.Float:
                    return CreateFloatValue(value, ref dataValue);
                case DataType.Double:
                    return CreateDoubleValue(value, ref dataValue);
                case DataType.DateTime:
                    return CreateDateTimeValue(value, ref dataValue);
                case DataType.TimeSpan:
                    return CreateTimeSpanValue(value, ref dataValue);
                case DataType.Binary:
                    return CreateBinaryValue(value, ref dataValue);
                case DataType.String:
                    return CreateStringValue(value, ref dataValue);
                default:
                    return false;
            }
        }

        private static bool CreateBooleanValue(object value, ref DataValue dataValue)
        {
            try
            {
                // Accepts bool, numbers (non-zero is true) and the strings "True"/"False". Null
                // gives false and still succeeds, while any other string throws and returns false.
                bool data = Convert.ToBoolean(value);
                dataValue = new BooleanValue(data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private static bool CreateByteValue(object value, ref DataValue dataValue)
        {
            try
            {
                // Out-of-range input throws instead of wrapping, so 300 returns false; the same
                // holds for every integer creator below. Floating inputs are rounded to the
                // nearest integer with ties to even, so 2.5 becomes 2, and null becomes 0 and
                // succeeds.
                byte data = Convert.ToByte(value);
                dataValue = new ByteValue(data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private static bool CreateSByteValue(object value, ref DataValue dataValue)
        {
            try
            {
                sbyte data = Convert.ToSByte(value);
                dataValue = new SByteValue(data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private static bool CreateShortValue(object value, ref DataValue dataValue)
        {
            try
            {
                short data = Convert.ToInt16(value);
                dataValue = new ShortValue(data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private static bool CreateUShortValue(object value, ref DataValue dataValue)
        {
            try
            {
                ushort data = Convert.ToUInt16(value);
                dataValue = new UShortValue(data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private static bool CreateIntValue(object value, ref DataValue dataValue)
        {
            try
            {
                // Strings are parsed as integers in the current culture: "42" succeeds, while
                // "4.2" throws and returns false.
                int data = Convert.ToInt32(value);
                dataValue = new IntValue(data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private static bool CreateUIntValue(object value, ref DataValue dataValue)
        {
            try
            {
                uint data = Convert.ToUInt32(value);
                dataValue = new UIntValue(data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private static bool CreateLongValue(object value, ref DataValue dataValue)
        {
            try
            {
                long data = Convert.ToInt64(value);
                dataValue = new LongValue(data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private static bool CreateULongValue(object value, ref DataValue dataValue)
        {
            try
            {
                ulong data = Convert.ToUInt64(value);
                dataValue = new ULongValue(data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private static bool CreateFloatValue(object value, ref DataValue dataValue)
        {
            try
            {
                // A double outside float range does not throw here; it becomes infinity.
                float data = Convert.ToSingle(value);
                dataValue = new FloatValue(data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private static bool CreateDoubleValue(object value, ref DataValue dataValue)
        {
            try
            {
                double data = Convert.ToDouble(value);
                dataValue = new DoubleValue(data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private static bool CreateDateTimeValue(object value, ref DataValue dataValue)
        {
            try
            {
                // Accepts a DateTime or a string parsed in the current culture. Null becomes
                // DateTime.MinValue and succeeds, while numeric input throws InvalidCastException
                // and returns false.
                DateTime data = Convert.ToDateTime(value);
                dataValue = new DateTimeValue(data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private static bool CreateTimeSpanValue(object value, ref DataValue dataValue)
        {
            // Only a boxed TimeSpan is accepted; strings are not parsed, so "01:00:00" returns
            // false.
            TimeSpan? data = value as TimeSpan?;
            if (data == null)
            {
                return false;
            }
            dataValue = new TimeSpanValue(data.Value);
            return true;
        }
        private static bool CreateBinaryValue(object value, ref DataValue dataValue)
        {
            // Any byte array, including an empty one, is accepted; null or any other type returns
            // false.
            byte[] data = value as byte[];
            if (data == null)
            {
                return false;
            }
            dataValue = new BinaryValue(data);
            return true;
        }
        private static bool CreateStringValue(object value, ref DataValue dataValue)
        {
            // There is no ToString fallback: the integer 5 returns false, while an empty string
            // succeeds.
            string data = value as string;
            if (data == null)
            {
                return false;
            }
            dataValue = new StringValue(data);
            return true;
        }
    }
}
