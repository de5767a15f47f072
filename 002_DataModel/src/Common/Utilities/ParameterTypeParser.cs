/*
 * Works out, for a device parameter, how its UI template is classified, which device data type it
 * maps to, and which CLR TypeCode holds that value. GetUiTemplateType inspects the runtime type of
 * the template's Item and its enum field. GetTempalateSize supplies a byte size with defaults.
 * GetFdiDataType combines both to pick a DataType, and GetClrDataType maps that DataType plus the
 * same size to a TypeCode. The size is therefore used twice: once to choose the wide or narrow
 * integer variant, and again to narrow SByte and Index into 8-, 16- or 32-bit CLR types.
 */
using System.Text;
using uFDI.Infrastructure.Datatypes;
using Fdi.Ui.DataModel;

namespace Fdi.Ui.Common.Utilities
{
    internal static class ParameterTypeParser
    {
        internal static Fdi.Ui.ViewModel.UiTemplateType GetUiTemplateType(UiTemplateT uITemplateField)
        {
            // A missing template counts as a signed integer; GetTempalateSize gives it size 1, so
            // it ends as DataType.SByte and TypeCode.SByte.
            if (uITemplateField == null)
                return Fdi.Ui.ViewModel.UiTemplateType.SignedInteger;

            // The Item checks run in this order and the first matching type decides; an Item of
            // none of these types falls through to SignedInteger at the end.
            if (uITemplateField.Item is BitEnumerationItemListT)
                return Fdi.Ui.ViewModel.UiTemplateType.BitEnumeration;

            if (uITemplateField.Item is EnumerationItemListT)
                return Fdi.Ui.ViewModel.UiTemplateType.Enumeration;

            if (uITemplateField.Item is DateTimeDataT)
            {
                switch ((DateTimeDataT)uITemplateField.Item)
                {
                    case DateTimeDataT.Date:
                        return Fdi.Ui.ViewModel.UiTemplateType.Date;
                    case DateTimeDataT.DateTime:
                        return Fdi.Ui.ViewModel.UiTemplateType.DateTime;
                    case DateTimeDataT.Duration:
                        return Fdi.Ui.ViewModel.UiTemplateType.Duration;
                    case DateTimeDataT.Time:
                        return Fdi.Ui.ViewModel.UiTemplateType.Time;
                    case DateTimeDataT.TimeValue:
                        return Fdi.Ui.ViewModel.UiTemplateType.TimeValue;
                }

                // A DateTimeDataT value outside the five listed cases maps to DateTime.
                return Fdi.Ui.ViewModel.UiTemplateType.DateTime;
            }

            if (uITemplateField.Item is NumericTemplateT)
            {
                // Numeric data types without a case fall back to SignedInteger.
                switch (((NumericTemplateT)uITemplateField.Item).DataType)
                {
                    case NumericDataT.Boolean:
                        return Fdi.Ui.ViewModel.UiTemplateType.Boolean;
                    case NumericDataT.Double:
                        return Fdi.Ui.ViewModel.UiTemplateType.Double;
                    case NumericDataT.FloatingPoint:
                        return Fdi.Ui.ViewModel.UiTemplateType.FloatingPoint;
                    case NumericDataT.SignedInteger:
                        return Fdi.Ui.ViewModel.UiTemplateType.SignedInteger;
                    case NumericDataT.UnsignedInteger:
                        return Fdi.Ui.ViewModel.UiTemplateType.UnSignedInteger;
                    default:
                        return Fdi.Ui.ViewModel.UiTemplateType.SignedInteger;
                }
            }

            if (uITemplateField.Item is StringTemplateT)
            {
                StringTemplateT stringTemplate = (StringTemplateT)uITemplateField.Item;

                switch (stringTemplate.DataType)
                {
                    case StringDataT.ASCII:
                        return Fdi.Ui.ViewModel.UiTemplateType.Ascii;
                    case StringDataT.BITSTRING:
                        return Fdi.Ui.ViewModel.UiTemplateType.BitString;
                    case StringDataT.EUC:
                        return Fdi.Ui.ViewModel.UiTemplateType.Euc;
                    case StringDataT.OCTET:
                        return Fdi.Ui.ViewModel.UiTemplateType.Octets;
                    case StringDataT.PACKED_ASCII:
                        return Fdi.Ui.ViewModel.UiTemplateType.PackedAscii;
                    case StringDataT.PASSWORD:
                        return Fdi.Ui.ViewModel.UiTemplateType.Password;
                    case StringDataT.VISIBLE:
                        return Fdi.Ui.ViewModel.UiTemplateType.Visible;
                    default:
                        // Unlisted string data types are shown as Visible.
                        return Fdi.Ui.ViewModel.UiTemplateType.Visible;
                }
            }

            return Fdi.Ui.ViewModel.UiTemplateType.SignedInteger;
        }

        internal static DataType GetFdiDataType(ParameterT parameter)
        {
            // Precondition: parameter is non-null, since GetTempalateSize reads
            // parameter.UITemplate first; that method classifies the template too, so
            // GetUiTemplateType runs twice per call.
            int templateSize = GetTempalateSize(parameter);


            switch (GetUiTemplateType(parameter.UITemplate))
            {
                case Fdi.Ui.ViewModel.UiTemplateType.Boolean:
                    return uFDI.Infrastructure.Datatypes.DataType.Boolean;

                case Fdi.Ui.ViewModel.UiTemplateType.BitEnumeration:
                case Fdi.Ui.ViewModel.UiTemplateType.Enumeration:
                    // Both enumeration kinds are carried as 64-bit unsigned values, whatever the
                    // template size.
                    return uFDI.Infrastructure.Datatypes.DataType.UInt64;

                case Fdi.Ui.ViewModel.UiTemplateType.TimeValue:
                    // Example: a TimeValue template with no size gets 4 from GetTempalateSize, and
                    // 4 is not > 4, so it becomes TimeSpan; a specified size of 8 makes it
                    // DateTime.
                    if (templateSize > 4)
                        return uFDI.Infrastructure.Datatypes.DataType.DateTime;
                    else
                        return uFDI.Infrastructure.Datatypes.DataType.TimeSpan;

                case Fdi.Ui.ViewModel.UiTemplateType.Date:
                case Fdi.Ui.ViewModel.UiTemplateType.DateTime:
                case Fdi.Ui.ViewModel.UiTemplateType.Time:
                    return uFDI.Infrastructure.Datatypes.DataType.DateTime;

                case Fdi.Ui.ViewModel.UiTemplateType.Duration:
                    return uFDI.Infrastructure.Datatypes.DataType.TimeSpan;

                case Fdi.Ui.ViewModel.UiTemplateType.Password:
                case Fdi.Ui.ViewModel.UiTemplateType.Ascii:
                case Fdi.Ui.ViewModel.UiTemplateType.PackedAscii:
                case Fdi.Ui.ViewModel.UiTemplateType.HexDecimal:
                case Fdi.Ui.ViewModel.UiTemplateType.BitString:
                case Fdi.Ui.ViewModel.UiTemplateType.Euc:
                case Fdi.Ui.ViewModel.UiTemplateType.Visible:
                    return uFDI.Infrastructure.Datatypes.DataType.String;

                case Fdi.Ui.ViewModel.UiTemplateType.Octets:
                    return uFDI.Infrastructure.Datatypes.DataType.ByteString;

                case Fdi.Ui.ViewModel.UiTemplateType.FloatingPoint:
                    return uFDI.Infrastructure.Datatypes.DataType.Float;

                case Fdi.Ui.ViewModel.UiTemplateType.SignedInteger:
                    // Sizes up to 4 give SByte, which GetClrDataType then narrows: size 1 stays
                    // SByte, 2 becomes Int16, 3 or 4 becomes Int32; sizes above 4 give Int64.
                    if (templateSize > 4)
                        return uFDI.Infrastructure.Datatypes.DataType.Int64;
                    else
                        return uFDI.Infrastructure.Datatypes.DataType.SByte;

                case Fdi.Ui.ViewModel.UiTemplateType.UnSignedInteger:
                    // Same split as the signed case: up to 4 yields Index, which GetClrDataType
                    // turns into Byte, UInt16 or UInt32; for example size 2 gives Index and then
                    // UInt16.
                    if (templateSize > 4)
                        return uFDI.Infrastructure.Datatypes.DataType.UInt64;
                    else
                        return uFDI.Infrastructure.Datatypes.DataType.Index;

                case Fdi.Ui.ViewModel.UiTemplateType.Double:
                    return uFDI.Infrastructure.Datatypes.DataType.Double;

                default:
                    // Any UiTemplateType without a case here maps to NotSupported.
                    return uFDI.Infrastructure.Datatypes.DataType.NotSupported;
            }
        }

        /// <summary>
        /// Only the SByte and Index cases read templateSize, so the size matters only for integers
        /// of 4 bytes or less; callers pass it separately from the DataType.
        /// </summary>
        internal static System.TypeCode GetClrDataType(DataType datatype, int templateSize)
        {
            switch (datatype)
            {
                case uFDI.Infrastructure.Datatypes.DataType.Boolean:
                    return System.TypeCode.Boolean;

                case uFDI.Infrastructure.Datatypes.DataType.Float:
                    return System.TypeCode.Single;

                case uFDI.Infrastructure.Datatypes.DataType.Double:
                    return System.TypeCode.Double;

                case uFDI.Infrastructure.Datatypes.DataType.SByte:
                    // Sizes below 3 other than 2, including 0 and negative values, give SByte; 3
                    // and above give Int32.
                    if (templateSize < 3)
                    {
                        if (templateSize == 2)
                            return System.TypeCode.Int16;
                        else
                            return System.TypeCode.SByte;
                    }
                    else
                        return System.TypeCode.Int32;

                case uFDI.Infrastructure.Datatypes.DataType.Int64:
                    return System.TypeCode.Int64;

                case uFDI.Infrastructure.Datatypes.DataType.Index:
                    if (templateSize < 3)
                    {
                        if (templateSize == 2)
                            return System.TypeCode.UInt16;
                        else
                            return System.TypeCode.Byte;
                    }
                    else
                        return System.TypeCode.UInt32;

                case uFDI.Infrastructure.Datatypes.DataType.UInt64:
                    return System.TypeCode.UInt64;

                case uFDI.Infrastructure.Datatypes.DataType.String:
                    return System.TypeCode.String;

                case uFDI.Infrastructure.Datatypes.DataType.TimeSpan:
                    // TypeCode has no TimeSpan member, so durations report Empty, as do
                    // ByteString, NotSupported and any other type reaching default.
                    return System.TypeCode.Empty;

                case uFDI.Infrastructure.Datatypes.DataType.DateTime:
                    return System.TypeCode.DateTime;

                default:
                    return System.TypeCode.Empty;
            }
        }

        /// <summary>
        /// Queries for the temaplate size as specified in the parameter.
        /// If not specified (but the template type would otherwise need a template size), a default value is returned.
        /// </summary>
        /// <returns>The template size as specified in the DD; 1 if the parameter has no template as specified in the DD; the default value if no template size is specified (but would be required).</returns>
        internal static int GetTempalateSize(ParameterT parameter)
        {
            // A null template gives 1, which makes GetFdiDataType choose the narrow integer
            // variants.
            if (parameter.UITemplate == null)
                return 1;//default if no template given at all

            switch (GetUiTemplateType(parameter.UITemplate))
            {
                case Fdi.Ui.ViewModel.UiTemplateType.TimeValue:
                    // Only TimeValue defaults to 4 when no size is given; with the > 4 test in
                    // GetFdiDataType, that default selects TimeSpan.
                    if (!parameter.UITemplate.UiTemplateSizeSpecified)
                        return 4;//default if template needs it but it isn't specified

                    return parameter.UITemplate.UiTemplateSize;


                case Fdi.Ui.ViewModel.UiTemplateType.Boolean:
                    // Boolean always reports 1, even when the template specifies a size.
                    return 1;//default value for this case

                default:
                    // All other types use the specified size, or 1 when UiTemplateSizeSpecified is
                    // false, in which case UiTemplateSize is ignored.
                    if (!parameter.UITemplate.UiTemplateSizeSpecified)
                        return 1;//default

                    return parameter.UITemplate.UiTemplateSize;
            }
        }
    }
}
