// Stand-in for the maker's uDTM framework (uDTM.DataTypes: FDT data types of parameters, print documents and device status), which can't be had: see README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace uDTM.DataTypes
{
    public enum FdtDataType
    {
        Control,
        FloatingPoint32,
        FloatingPoint64,
        SignedInteger,
        UnsignedInteger,
        Utf8,
        Latin1,
        TimeDuration,
        Iso_Latin1,
        Utf_Latin1,
        VisibleString,
        VisibleString65,
        Date,
        DateAndTime,
        TimeValue,
        Time,
        BooleanT,
        OctetString,
        DdItemString,
        LocalEnumerator,
        IP4Address,
        IP6Address,
        UUID,
        BitEnumDyn,
        StructVarDyn,

        // The names the set-parameters job gives the types that the get-parameters job names as above.
        [XmlIgnore] UInt8 = Control,
        [XmlIgnore] FloatData = FloatingPoint32,
        [XmlIgnore] DoubleData = FloatingPoint64,
        [XmlIgnore] Int32 = SignedInteger,
        [XmlIgnore] UInt32 = UnsignedInteger,
        [XmlIgnore] Ascii = VisibleString,
        [XmlIgnore] AsciiText = Iso_Latin1,
        [XmlIgnore] DateData = DateAndTime,
        [XmlIgnore] TimeData = Time,
        [XmlIgnore] OctetDyn = OctetString,
    }

    /// <summary>XML serialisation of the FDT data types (and of any type XmlSerializer handles).</summary>
    public static class Serializer<T>
    {
        private static readonly XmlSerializer _Serializer = new XmlSerializer(typeof(T));

        public static T Deserialize(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)_Serializer.Deserialize(reader);
            }
        }

        public static string Serialize(T value, XmlSerializerNamespaces namespaces, XmlWriterSettings settings)
        {
            var builder = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(builder, settings))
            {
                _Serializer.Serialize(writer, value, namespaces);
            }

            return builder.ToString();
        }
    }

    public class DtmVariables
    {
        public string Name { get; set; }

        public List<DtmVariable> DtmVariable { get; set; }

        public List<DtmVariables> DtmVariableList { get; set; }
    }

    public class DtmVariable
    {
        public string Name { get; set; }

        public string Descriptor { get; set; }

        public string Unit { get; set; }

        public VariableValue Value { get; set; }

        public List<SemanticInformation> SemanticInformation { get; set; }

        public static DtmVariable CreateNumberVariable(string name, FdtDataType dataType, object value, string descriptor, string unit)
        {
            DtmVariable variable = Create(name, dataType);
            variable.Descriptor = descriptor;
            variable.Unit = unit;
            variable.Value.Variant.NumberData = new NumberData { Number = Convert.ToString(value, CultureInfo.InvariantCulture) };
            return variable;
        }

        public static DtmVariable CreateStringVariable(string name, FdtDataType dataType, string value)
        {
            DtmVariable variable = Create(name, dataType);
            variable.Value.Variant.StringData = new StringData { String = value };
            return variable;
        }

        public static DtmVariable CreateDateTimeVariable(string name, FdtDataType dataType, DateTime value)
        {
            DtmVariable variable = Create(name, dataType);
            variable.Value.Variant.TimeData = new TimeData { Time = value };
            return variable;
        }

        /// <summary>The binary value is given (and kept) as hexadecimal text.</summary>
        public static DtmVariable CreateBinaryVariable(string name, FdtDataType dataType, string hexValue)
        {
            return CreateStringVariable(name, dataType, hexValue);
        }

        public static DtmVariable CreateStructuredVariable(string name, FdtDataType dataType, string value, List<StructElement> elements)
        {
            DtmVariable variable = CreateStringVariable(name, dataType, value);
            variable.Value.Variant.StructElement = elements;
            return variable;
        }

        private static DtmVariable Create(string name, FdtDataType dataType)
        {
            return new DtmVariable { Name = name, Value = new VariableValue { Variant = new Variant { DataType = dataType } } };
        }
    }

    public class VariableValue
    {
        public Variant Variant { get; set; }
    }

    public class Variant
    {
        public FdtDataType DataType { get; set; }

        public NumberData NumberData { get; set; }

        public StringData StringData { get; set; }

        public TimeData TimeData { get; set; }

        public List<StructElement> StructElement { get; set; }
    }

    public class NumberData
    {
        public string Number { get; set; }
    }

    public class StringData
    {
        public string String { get; set; }
    }

    public class TimeData
    {
        public DateTime Time { get; set; }
    }

    public class StructElement
    {
    }

    public class SemanticInformation
    {
        public string ApplicationDomain { get; set; }

        public string SemanticId { get; set; }
    }

    public enum StatusFlag
    {
        None,
        Ok,
        Error,
        Green,
        GreenIntense,
        RedBlink,
        RedIntense,
    }

    public class DocumentVariables
    {
        public string Name { get; set; }

        public List<DocumentVariables> ChildDocumentVariables { get; set; }

        public List<DocumentVariable> DocumentVariable { get; set; }

        public List<uDTM.Common.EventHandlers.GraphicReference> GraphicReference { get; set; }
    }

    public class DocumentVariable
    {
        public string Name { get; set; }

        public string Descriptor { get; set; }

        public string Display { get; set; }

        public StatusFlag StatusFlag { get; set; }

        public Unit Unit { get; set; }

        public Ranges Ranges { get; set; }
    }

    public class Unit
    {
        public EnumeratorVariable EnumeratorVariable { get; set; }
    }

    public class EnumeratorVariable
    {
        public FdtVariable Variable { get; set; }
    }

    public class FdtVariable
    {
        public EnumeratorEntry EnumeratorEntry { get; set; }
    }

    public class EnumeratorEntry
    {
        public uint Index { get; set; }

        public string Name { get; set; }

        public string Descriptor { get; set; }
    }

    public class Ranges
    {
        public List<Range> Range { get; set; }
    }

    public class Range
    {
        public RangeType LowerRange { get; set; }

        public RangeType UpperRange { get; set; }
    }

    public class RangeType
    {
        public NumberData NumberData { get; set; }
    }
}

// JobPrintParameters, the only file that imports this namespace, names GraphicReference alone.
namespace uDTM.Common.EventHandlers
{
    public class GraphicReference
    {
        public string Path { get; set; }
    }
}

// DeviceDtmBOModel, the only file that imports this namespace, names these lists alone.
namespace uDTM.Hart
{
    public class DtmItemInfoList
    {
    }

    public class DtmItemSelectionList
    {
    }

    public class DtmItemList
    {
    }
}
