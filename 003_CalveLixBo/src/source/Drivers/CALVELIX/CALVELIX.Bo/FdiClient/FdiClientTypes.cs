/*
 * Defines enumerations that XmlSerializer reads and writes by member name within one client XML
 * namespace, covering value kinds, response kinds, line roles, menu styles, data encodings,
 * orientation, sizing, scaling and time units. Because the XML text is the member name, renaming
 * or re-casing a member breaks round-tripping of existing documents. The two choice enums set
 * IncludeInSchema = false, so schema export omits them while serialization still uses them.
 */
using System;
using System.Xml.Serialization;

[Serializable]
[XmlType(Namespace = "http://fdi.org/2010/client", IncludeInSchema = false)]
public enum ItemChoiceType
{
    Boolean,
    Date,
    DateTime,
    Double,
    Duration,
    Float,
    Integer,
    String,
    Time,
    UnsignedInteger
}

[Serializable]
[XmlType(Namespace = "http://fdi.org/2010/client", IncludeInSchema = false)]
public enum ItemChoiceType1
{
    AbortResponse,
    AbortingNotificationConfirmation,
    AcknowledgementResponse,
    DelayMessageResponse,
    InfoResponse,
    InputResponse,
    ParameterInputResponse,
    SelectionResponse,
    UidResponse
}

[Serializable]
[XmlType(Namespace = "http://fdi.org/2010/client")]
public enum LineTypeT
{
    Data,
    Data0,
    Data1,
    Data2,
    Data3,
    Data4,
    Data5,
    Data6,
    Data7,
    Data8,
    Data9,
    LowLimit,
    LowLowLimit,
    HighLimit,
    HighHighLimit,
    Transparent
}

[Serializable]
[XmlType(Namespace = "http://fdi.org/2010/client")]
public enum MenuStyleT
{
    Menu,
    Group,
    Page,
    Table,
    Window,
    Dialog,
    Record,
    Collection,
    ItemArray,
    EditDisplay
}

[Serializable]
[XmlType(Namespace = "http://fdi.org/2010/client")]
public enum NumericDataT
{
    SignedInteger,
    UnsignedInteger,
    FloatingPoint,
    Double,
    Boolean
}

[Serializable]
[XmlType(Namespace = "http://fdi.org/2010/client")]
public enum OrientationT
{
    Horizontal,
    Vertical
}

[Serializable]
[Flags]
[XmlType(Namespace = "http://fdi.org/2010/client")]
public enum ParameterClassT : long
{
    ALARM = 1L << 0,
    ANALOG_INPUT = 1L << 1,
    ANALOG_OUTPUT = 1L << 2,
    COMPUTATION = 1L << 3,
    CONDITION_MONITORING = 1L << 4,
    CONTAINED = 1L << 5,
    CORRECTION = 1L << 6,
    DEVICE = 1L << 7,
    DEVICE_COMMISSIONING = 1L << 8,
    DEVICE_ENGINEERING = 1L << 9,
    DEVICE_MAINTENANCE = 1L << 10,
    DEVICE_STATUS_VIEW = 1L << 11,
    DIAGNOSTIC = 1L << 12,
    DIGITAL_INPUT = 1L << 13,
    DIGITAL_OUTPUT = 1L << 14,
    DISCRETE_INPUT = 1L << 15,
    DISCRETE_OUTPUT = 1L << 16,
    DYNAMIC = 1L << 17,
    FREQUENCY_INPUT = 1L << 18,
    FREQUENCY_OUTPUT = 1L << 19,
    HART = 1L << 20,
    INPUT = 1L << 21,
    IS_CONFIG = 1L << 22,
    LOCAL = 1L << 23,
    LOCAL_DISPLAY = 1L << 24,
    OPERATE = 1L << 25,
    OPTIONAL = 1L << 26,
    OUTPUT = 1L << 27,
    SERVICE = 1L << 28,
    SYSTEM_ENGINEERING = 1L << 29,
    TEMPORARY = 1L << 30,
    TUNE = 1L << 31
}

[Serializable]
[XmlType(Namespace = "http://fdi.org/2010/client")]
public enum ScalingT
{
    Linear,
    Logarithmic
}

[Serializable]
[XmlType(Namespace = "http://fdi.org/2010/client")]
public enum SizeT
{
    XXX_SMALL,
    XX_SMALL,
    X_SMALL,
    SMALL,
    MEDIUM,
    LARGE,
    X_LARGE,
    XX_LARGE
}

[Serializable]
[XmlType(Namespace = "http://fdi.org/2010/client")]
public enum StringDataT
{
    ASCII,
    BITSTRING,
    EUC,
    PACKED_ASCII,
    PASSWORD,
    VISIBLE,
    OCTET
}

[Serializable]
[XmlType(Namespace = "http://fdi.org/2010/client")]
public enum TimeScaleT
{
    SECONDS,
    MINUTES,
    HOURS
}
