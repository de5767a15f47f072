namespace Fdi.Ui.ViewModel
{
    public enum UiTemplateType
    {
        BitEnumeration,
        Enumeration,
        Date,
        DateTime,
        Time,
        Password,
        SignedInteger,
        UnSignedInteger,
        FloatingPoint,
        Double,
        Duration,
        TimeValue,
        Ascii,
        PackedAscii,
        HexDecimal,
        BitString,
        Euc,
        Octets,
        Visible,
        Boolean
    }
}
