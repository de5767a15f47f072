/*
 * Enumerations serialized as XML types in the FDI client namespace, covering access mode, action
 * classes, chart kinds, date and time data kinds, and handling; XmlSerializer writes them by
 * member name, so renaming a member changes the XML.
 */
using System;
using System.Xml.Serialization;

[Serializable]
[XmlType(Namespace = "http://fdi.org/2010/client")]
public enum AccessT
{
    ONLINE = 0,
    OFFLINE = 1,
}

/// <summary>
/// Each member is a distinct power of two from 1 to 2097152, so classes combine with bitwise OR,
/// for example ALARM | HART = 16385, which XmlSerializer writes as space-separated names.
/// </summary>
[Serializable]
[Flags]
[XmlType(Namespace = "http://fdi.org/2010/client")]
public enum ActionClassT
{
    ALARM = 1,
    ANALOG_OUTPUT = 2,
    COMPUTATION = 4,
    CONDITION_MONITORING = 8,
    CONTAINED = 16,
    CORRECTION = 32,
    DEVICE = 64,
    DEVICE_COMMISSIONING = 128,
    DEVICE_ENGINEERING = 256,
    DEVICE_MAINTENANCE = 512,
    DEVICE_STATUS_VIEW = 1024,
    DIAGNOSTIC = 2048,
    DISCRETE = 4096,
    FREQUENCY = 8192,
    HART = 16384,
    INPUT = 32768,
    LOCAL_DISPLAY = 65536,
    OPERATE = 131072,
    OUTPUT = 262144,
    SERVICE = 524288,
    SYSTEM_ENGINEERING = 1048576,
    TUNE = 2097152,
}

[Serializable]
[XmlType(Namespace = "http://fdi.org/2010/client")]
public enum ChartTypeT
{
    Gauge = 0,
    HorizontalBar = 1,
    Scope = 2,
    Strip = 3,
    Sweep = 4,
    VerticalBar = 5,
}

[Serializable]
[XmlType(Namespace = "http://fdi.org/2010/client")]
public enum DateTimeDataT
{
    Date = 0,
    Time = 1,
    DateTime = 2,
    Duration = 3,
    TimeValue = 4,
}

[Serializable]
[XmlType(Namespace = "http://fdi.org/2010/client")]
public enum HandlingT
{
    rw = 0,
    wo = 1,
    ro = 2,
}
