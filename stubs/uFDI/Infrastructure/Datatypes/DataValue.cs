// Stand-in for the maker's uFDI.Infrastructure framework (device data values), which can't be had: see README.md.
using System;
using System.Runtime.Serialization;

namespace uFDI.Infrastructure.Datatypes
{
    public enum DataType
    {
        Invalid,
        NotSupported,
        Boolean,
        Byte,
        SByte,
        Short,
        UShort,
        Int,
        UInt,
        Long,
        ULong,
        Float,
        Double,
        String,
        DateTime,
        TimeSpan,
        Binary,
        Image,
        Enum,
        EUInfo,
        Array,
        Range,

        // The engine names some types by their use: an integer of more than four bytes, an unsigned
        // integer of up to four bytes (an index), a string of bytes.
        Int64 = Long,
        UInt64 = ULong,
        Index = UInt,
        ByteString = Binary,
    }

    /// <summary>A value read from or written to a device node: it carries what it is given.</summary>
    [DataContract(Namespace = DataValue.Namespace)]
    [KnownType(typeof(NullValue))]
    [KnownType(typeof(BooleanValue))]
    [KnownType(typeof(ByteValue))]
    [KnownType(typeof(SByteValue))]
    [KnownType(typeof(ShortValue))]
    [KnownType(typeof(UShortValue))]
    [KnownType(typeof(IntValue))]
    [KnownType(typeof(UIntValue))]
    [KnownType(typeof(LongValue))]
    [KnownType(typeof(ULongValue))]
    [KnownType(typeof(FloatValue))]
    [KnownType(typeof(DoubleValue))]
    [KnownType(typeof(StringValue))]
    [KnownType(typeof(DateTimeValue))]
    [KnownType(typeof(TimeSpanValue))]
    [KnownType(typeof(BinaryValue))]
    [KnownType(typeof(ImageValue))]
    [KnownType(typeof(EnumValue))]
    [KnownType(typeof(EUInfoValue))]
    [KnownType(typeof(ArrayValue<DataValue>))]
    public abstract class DataValue
    {
        internal const string Namespace = "http://fdi.org/2010/stand-in/datatypes";

        public object Value => GetValue();

        public abstract DataType DataType { get; }

        protected abstract object GetValue();

        public override string ToString() => Convert.ToString(GetValue());
    }

    [DataContract(Namespace = DataValue.Namespace)]
    public abstract class DataValue<T> : DataValue
    {
        protected DataValue(T value)
        {
            Value = value;
        }

        [DataMember]
        public new T Value { get; set; }

        protected override object GetValue() => Value;
    }

    [DataContract(Namespace = DataValue.Namespace)]
    public class NullValue : DataValue
    {
        public override DataType DataType => DataType.Invalid;

        protected override object GetValue() => null;
    }

    [DataContract(Namespace = DataValue.Namespace)]
    public class BooleanValue : DataValue<bool>
    {
        public BooleanValue(bool value) : base(value) { }
        public override DataType DataType => DataType.Boolean;
    }

    [DataContract(Namespace = DataValue.Namespace)]
    public class ByteValue : DataValue<byte>
    {
        public ByteValue(byte value) : base(value) { }
        public override DataType DataType => DataType.Byte;
    }

    [DataContract(Namespace = DataValue.Namespace)]
    public class SByteValue : DataValue<sbyte>
    {
        public SByteValue(sbyte value) : base(value) { }
        public override DataType DataType => DataType.SByte;
    }

    [DataContract(Namespace = DataValue.Namespace)]
    public class ShortValue : DataValue<short>
    {
        public ShortValue(short value) : base(value) { }
        public override DataType DataType => DataType.Short;
    }

    [DataContract(Namespace = DataValue.Namespace)]
    public class UShortValue : DataValue<ushort>
    {
        public UShortValue(ushort value) : base(value) { }
        public override DataType DataType => DataType.UShort;
    }

    [DataContract(Namespace = DataValue.Namespace)]
    public class IntValue : DataValue<int>
    {
        public IntValue(int value) : base(value) { }
        public override DataType DataType => DataType.Int;
    }

    [DataContract(Namespace = DataValue.Namespace)]
    public class UIntValue : DataValue<uint>
    {
        public UIntValue(uint value) : base(value) { }
        public override DataType DataType => DataType.UInt;
    }

    [DataContract(Namespace = DataValue.Namespace)]
    public class LongValue : DataValue<long>
    {
        public LongValue(long value) : base(value) { }
        public override DataType DataType => DataType.Long;
    }

    [DataContract(Namespace = DataValue.Namespace)]
    public class ULongValue : DataValue<ulong>
    {
        public ULongValue(ulong value) : base(value) { }
        public override DataType DataType => DataType.ULong;
    }

    [DataContract(Namespace = DataValue.Namespace)]
    public class FloatValue : DataValue<float>
    {
        public FloatValue(float value) : base(value) { }
        public override DataType DataType => DataType.Float;
    }

    [DataContract(Namespace = DataValue.Namespace)]
    public class DoubleValue : DataValue<double>
    {
        public DoubleValue(double value) : base(value) { }
        public override DataType DataType => DataType.Double;
    }

    [DataContract(Namespace = DataValue.Namespace)]
    public class StringValue : DataValue<string>
    {
        public StringValue(string value) : base(value) { }
        public override DataType DataType => DataType.String;
    }

    [DataContract(Namespace = DataValue.Namespace)]
    public class DateTimeValue : DataValue<DateTime>
    {
        public DateTimeValue(DateTime value) : base(value) { }
        public override DataType DataType => DataType.DateTime;
    }

    [DataContract(Namespace = DataValue.Namespace)]
    public class TimeSpanValue : DataValue<TimeSpan>
    {
        public TimeSpanValue(TimeSpan value) : base(value) { }
        public override DataType DataType => DataType.TimeSpan;
    }

    [DataContract(Namespace = DataValue.Namespace)]
    public class BinaryValue : DataValue<byte[]>
    {
        public BinaryValue(byte[] value) : base(value) { }
        public override DataType DataType => DataType.Binary;
    }

    /// <summary>An image: the bytes of its file (PNG, GIF, BMP, JPEG).</summary>
    [DataContract(Namespace = DataValue.Namespace)]
    public class ImageValue : DataValue<byte[]>
    {
        public ImageValue(byte[] value) : base(value) { }
        public override DataType DataType => DataType.Image;
    }

    [DataContract(Namespace = DataValue.Namespace)]
    public class LocalizedText
    {
        [DataMember]
        public string Text { get; set; }

        [DataMember]
        public string Locale { get; set; }

        public override string ToString() => Text;
    }

    /// <summary>One entry of an enumeration: its index and label.</summary>
    [DataContract(Namespace = DataValue.Namespace)]
    public class EnumEntry
    {
        [DataMember]
        public ulong Index { get; set; }

        [DataMember]
        public LocalizedText Label { get; set; }

        [DataMember]
        public LocalizedText Help { get; set; }

        public override string ToString() => Label?.Text;
    }

    [DataContract(Namespace = DataValue.Namespace)]
    public class EnumValue : DataValue<EnumEntry>
    {
        public EnumValue(EnumEntry value) : base(value) { }
        public override DataType DataType => DataType.Enum;
    }

    /// <summary>Engineering unit of a value.</summary>
    [DataContract(Namespace = DataValue.Namespace)]
    public class EUInfo
    {
        [DataMember]
        public int UnitId { get; set; }

        [DataMember]
        public LocalizedText DisplayName { get; set; }

        [DataMember]
        public LocalizedText Description { get; set; }

        public override string ToString() => DisplayName?.Text;
    }

    [DataContract(Namespace = DataValue.Namespace)]
    public class EUInfoValue : DataValue<EUInfo>
    {
        public EUInfoValue(EUInfo value) : base(value) { }
        public override DataType DataType => DataType.EUInfo;
    }

    [DataContract(Namespace = DataValue.Namespace)]
    public class ArrayValue<T> : DataValue<uDTMList<T>>
    {
        public ArrayValue(uDTMList<T> value) : base(value) { }
        public override DataType DataType => DataType.Array;
    }

    /// <summary>A range of values: lower and upper limit.</summary>
    [DataContract(Namespace = DataValue.Namespace)]
    public class RangeValue<T> : DataValue
    {
        [DataMember]
        public T Min { get; set; }

        [DataMember]
        public T Max { get; set; }

        public override DataType DataType => DataType.Range;

        protected override object GetValue() => this;
    }
}
