/*
 * Defines the object model that XmlSerializer maps onto a client XML namespace, rooted at
 * UidLayoutInformation, which holds one action request, action response or menu. Deserializing
 * builds a tree down from that root: requests carry one typed prompt, responses carry an answer
 * held in VariantT or an empty ResponseT, and menus and parameters nest templates, action lists,
 * charts and axes. The classes hold only data, and their attributes decide element names, runtime
 * types and what is left out on write. Recurring rules: a choice enum names the element for an
 * object Item, a bool XSpecified gates writing X, and constructors mirror DefaultValue.
 */
namespace Fdi.Ui.DataModel
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace="http://fdi.org/2010/client")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://fdi.org/2010/client", IsNullable=false)]
    public partial class UidLayoutInformation {
        
        /// <summary>
        /// Holds one of three payloads. ActionRequestT, ActionResponseT and MenuT are distinct
        /// types, so the serializer picks the element name from the runtime type of the object
        /// stored here and no choice enum is needed. An object of any other type cannot be written,
        /// and a null value writes the root element with no child.
        /// </summary>
        private object itemField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ActionRequest", typeof(ActionRequestT))]
        [System.Xml.Serialization.XmlElementAttribute("ActionResponse", typeof(ActionResponseT))]
        [System.Xml.Serialization.XmlElementAttribute("Menu", typeof(MenuT))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class ActionRequestT {
        
        /// <summary>
        /// Written before the request element, since XmlSerializer emits members in property
        /// declaration order; moving the Item property above this one would change the element
        /// order in the output. A null string is left out of the XML entirely.
        /// </summary>
        private string editContextField;
        
        /// <summary>
        /// Holds one of nine request kinds, each bound to its own class, so the runtime type alone
        /// fixes the element name; for example a DelayMessageRequestT instance is written as a
        /// DelayMessageRequest element. Each ActionRequestT can carry only one request, because
        /// this is a single object and not an array.
        /// </summary>
        private object itemField;
        
        /// <remarks/>
        public string EditContext {
            get {
                return this.editContextField;
            }
            set {
                this.editContextField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AbortRequest", typeof(AbortRequestT))]
        [System.Xml.Serialization.XmlElementAttribute("AbortingNotification", typeof(AbortingNotificationT))]
        [System.Xml.Serialization.XmlElementAttribute("AcknowledgementRequest", typeof(AcknowledgementRequestT))]
        [System.Xml.Serialization.XmlElementAttribute("DelayMessageRequest", typeof(DelayMessageRequestT))]
        [System.Xml.Serialization.XmlElementAttribute("InfoRequest", typeof(InfoRequestT))]
        [System.Xml.Serialization.XmlElementAttribute("InputRequest", typeof(InputRequestT))]
        [System.Xml.Serialization.XmlElementAttribute("ParameterInputRequest", typeof(ParameterInputRequestT))]
        [System.Xml.Serialization.XmlElementAttribute("SelectionRequest", typeof(SelectionRequestT))]
        [System.Xml.Serialization.XmlElementAttribute("UIDRequest", typeof(UidRequestT))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class AbortRequestT {
        
        /// <summary>
        /// The only payload of an abort request. When it is null the serializer still writes the
        /// AbortRequest element, just without a Message child, so the element still selects this
        /// type on read.
        /// </summary>
        private string messageField;
        
        /// <remarks/>
        public string Message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class InputResponseT {
        
        /// <summary>
        /// Carries the answer value when an ActionResponseT holds an InputResponse element; both
        /// the value and its element name live inside VariantT, so this class adds no typing of its
        /// own.
        /// </summary>
        private VariantT inputValueField;
        
        /// <remarks/>
        public VariantT InputValue {
            get {
                return this.inputValueField;
            }
            set {
                this.inputValueField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class VariantT {
        
        /// <summary>
        /// Several element names share one CLR type: Date, DateTime and Time all map to DateTime,
        /// and Duration, Integer, String and UnsignedInteger all map to string. The runtime type
        /// therefore cannot choose the element, so ItemElementName must be set together with Item;
        /// for example Item = "42" with the enum naming Integer writes an Integer element, while
        /// naming String writes the same text as a String element.
        /// </summary>
        private object itemField;

        /// <summary>
        /// Not serialized as an element of its own; the serializer sets it on read to the name of
        /// the element it found. On write its value must agree with the type stored in Item,
        /// because a name whose mapped type differs from the stored object cannot be serialized.
        /// </summary>
        private FdiVariantType itemElementNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Boolean", typeof(bool))]
        [System.Xml.Serialization.XmlElementAttribute("Date", typeof(System.DateTime), DataType="date")]
        [System.Xml.Serialization.XmlElementAttribute("DateTime", typeof(System.DateTime))]
        [System.Xml.Serialization.XmlElementAttribute("Double", typeof(double))]
        [System.Xml.Serialization.XmlElementAttribute("Duration", typeof(string), DataType="duration")]
        [System.Xml.Serialization.XmlElementAttribute("Float", typeof(float))]
        [System.Xml.Serialization.XmlElementAttribute("Integer", typeof(string), DataType="integer")]
        [System.Xml.Serialization.XmlElementAttribute("String", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("Time", typeof(System.DateTime), DataType="time")]
        [System.Xml.Serialization.XmlElementAttribute("UnsignedInteger", typeof(string), DataType="nonNegativeInteger")]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public object Item {
            // Because of the DataType settings, a DateTime stored under the Date choice is written
            // without its time of day and one stored under Time without its date, so the dropped
            // part does not survive a round trip. Integer and UnsignedInteger values are strings,
            // so their digits are not bound by the range of any fixed-width CLR integer.
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public FdiVariantType ItemElementName
        {
            get
            {
                return this.itemElementNameField;
            }
            set
            {
                this.itemElementNameField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class SelectionResponseT {
        
        /// <summary>
        /// Always written, zero included, since it has neither a Specified flag nor a DefaultValue;
        /// the unsigned type rules out negative values in memory.
        /// </summary>
        private ulong selectedOptionField;
        
        /// <remarks/>
        public ulong SelectedOption {
            get {
                return this.selectedOptionField;
            }
            set {
                this.selectedOptionField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class UidResponseT {
        
        /// <summary>
        /// Like SelectedOption, this plain value type has no Specified companion or default, so it
        /// is always written, and a new instance sends 0 unless the caller sets it.
        /// </summary>
        private ulong selectedButtonField;
        
        /// <remarks/>
        public ulong SelectedButton {
            get {
                return this.selectedButtonField;
            }
            set {
                this.selectedButtonField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class ResponseT {
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class ActionResponseT {
        
        /// <summary>
        /// Six of the nine element names (AbortResponse, AbortingNotificationConfirmation,
        /// AcknowledgementResponse, DelayMessageResponse, InfoResponse, ParameterInputResponse) map
        /// to the empty ResponseT. The runtime type cannot tell them apart, so the element name
        /// comes from ItemElementName. For example, a ResponseT paired with the enum value for
        /// AcknowledgementResponse writes an empty AcknowledgementResponse element.
        /// </summary>
        private object itemField;

        /// <summary>
        /// Set by the serializer on read from the element name it met, and the only record of which
        /// kind a ResponseT answer was. For InputResponse, SelectionResponse or UidResponse, the
        /// stored object must also be of the matching class, not just the enum value.
        /// </summary>
        private ActionResponseType itemElementNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AbortResponse", typeof(ResponseT))]
        [System.Xml.Serialization.XmlElementAttribute("AbortingNotificationConfirmation", typeof(ResponseT))]
        [System.Xml.Serialization.XmlElementAttribute("AcknowledgementResponse", typeof(ResponseT))]
        [System.Xml.Serialization.XmlElementAttribute("DelayMessageResponse", typeof(ResponseT))]
        [System.Xml.Serialization.XmlElementAttribute("InfoResponse", typeof(ResponseT))]
        [System.Xml.Serialization.XmlElementAttribute("InputResponse", typeof(InputResponseT))]
        [System.Xml.Serialization.XmlElementAttribute("ParameterInputResponse", typeof(ResponseT))]
        [System.Xml.Serialization.XmlElementAttribute("SelectionResponse", typeof(SelectionResponseT))]
        [System.Xml.Serialization.XmlElementAttribute("UidResponse", typeof(UidResponseT))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ActionResponseType ItemElementName {
            get {
                return this.itemElementNameField;
            }
            set {
                this.itemElementNameField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class DelayMessageRequestT {
        
        private string messageField;
        
        /// <summary>
        /// Written after Message by declaration order. As a ulong with no Specified flag it is
        /// always written, so a zero wait is sent as 0 and is not omitted.
        /// </summary>
        private ulong secondsToWaitField;
        
        /// <remarks/>
        public string Message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
            }
        }

        /// <remarks/>
        public ulong SecondsToWait {
            get {
                return this.secondsToWaitField;
            }
            set {
                this.secondsToWaitField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class InfoRequestT {
        
        /// <summary>
        /// Same shape as the abort request's Message: a null string drops only the Message child,
        /// while the InfoRequest element itself is still written by its parent.
        /// </summary>
        private string messageField;
        
        /// <remarks/>
        public string Message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class ParameterInputRequestT {
        
        private string promptField;
        
        /// <summary>
        /// Written after Prompt by declaration order. It embeds a full ParameterT with template,
        /// handling and display settings, the same type a MenuT item list uses for its Parameter
        /// entries, so both places share one layout.
        /// </summary>
        private ParameterT parameterField;
        
        /// <remarks/>
        public string Prompt {
            get {
                return this.promptField;
            }
            set {
                this.promptField = value;
            }
        }

        /// <remarks/>
        public ParameterT Parameter {
            get {
                return this.parameterField;
            }
            set {
                this.parameterField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class ParameterT : UiElementSizeableT {
        
        /// <summary>
        /// ParameterT derives from UiElementSizeableT, so its own elements come after those of
        /// LabelT, LabelHelpT, UiElementT and UiElementSizeableT in base-first order, and then
        /// follow the property order of this class.
        /// </summary>
        private UiTemplateT uITemplateField;
        
        private string unitField;
        
        private HandlingT handlingField;
        
        private RangeListT rangeListField;
        
        private string displayFormatField;
        
        private string editFormatField;
        
        private string timeFormatField;
        
        private TimeScaleT timeScaleField;

        /// <summary>
        /// Controls whether TimeScale is written at all. It stays false until set, so assigning
        /// TimeScale alone changes nothing in the XML; on read the serializer sets it true when a
        /// TimeScale element is present.
        /// </summary>
        private bool timeScaleFieldSpecified;

        private bool displayLabelField;
        
        private bool displayValueField;
        
        private bool displayUnitField;
        
        private ActionListT preEditActionListField;
        
        private ActionListT postEditActionListField;
        
        private double scalingFactorField;

        /// <summary>
        /// A double has no natural absent value, so presence is tracked here. Setting ScalingFactor
        /// = 2.5 while this flag stays false writes no ScalingFactor element, and a reader must
        /// check the flag before trusting a 0.0 read from a document that omitted it.
        /// </summary>
        private bool scalingFactorFieldSpecified;

        private ParameterClassT classField;

        /// <summary>
        /// Class works the same way through ClassSpecified: without the flag, the enum's zero value
        /// could not be told apart from an omitted Class element.
        /// </summary>
        private bool classFieldSpecified;
        
        /// <summary>
        /// Seeds the fields with the values named by the DefaultValue attributes below. The
        /// serializer omits an element whose value equals its DefaultValue, and on read an omitted
        /// element leaves the constructor value in place, so both sides agree: rw handling and true
        /// display flags are never written, and a Parameter without them reads back as rw and true.
        /// Without these assignments, omitted flags would read back as false.
        /// </summary>
        public ParameterT() {
            this.handlingField = HandlingT.rw;
            this.displayLabelField = true;
            this.displayValueField = true;
            this.displayUnitField = true;
        }
        
        /// <remarks/>
        public UiTemplateT UITemplate {
            get {
                return this.uITemplateField;
            }
            set {
                this.uITemplateField = value;
            }
        }
        
        /// <remarks/>
        public string Unit {
            get {
                return this.unitField;
            }
            set {
                this.unitField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(HandlingT.rw)]
        public HandlingT Handling {
            // Only a Handling other than rw reaches the XML. Changing the default means changing
            // both the attribute and the constructor, or a parameter that is written and then read
            // back would not match.
            get {
                return this.handlingField;
            }
            set {
                this.handlingField = value;
            }
        }
        
        /// <remarks/>
        public RangeListT RangeList {
            get {
                return this.rangeListField;
            }
            set {
                this.rangeListField = value;
            }
        }
        
        /// <remarks/>
        public string DisplayFormat {
            get {
                return this.displayFormatField;
            }
            set {
                this.displayFormatField = value;
            }
        }
        
        /// <remarks/>
        public string EditFormat {
            get {
                return this.editFormatField;
            }
            set {
                this.editFormatField = value;
            }
        }
        
        /// <remarks/>
        public string TimeFormat {
            get {
                return this.timeFormatField;
            }
            set {
                this.timeFormatField = value;
            }
        }
        
        /// <remarks/>
        public TimeScaleT TimeScale {
            get {
                return this.timeScaleField;
            }
            set {
                this.timeScaleField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeScaleSpecified
        {
            get
            {
                return this.timeScaleFieldSpecified;
            }
            set
            {
                this.timeScaleFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool DisplayLabel {
            // DisplayLabel, DisplayValue and DisplayUnit share one rule: true omits the element
            // and false emits it, so a document lists only the flags that are turned off.
            get {
                return this.displayLabelField;
            }
            set {
                this.displayLabelField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool DisplayValue {
            get {
                return this.displayValueField;
            }
            set {
                this.displayValueField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool DisplayUnit {
            get {
                return this.displayUnitField;
            }
            set {
                this.displayUnitField = value;
            }
        }
        
        /// <remarks/>
        public ActionListT PreEditActionList {
            // ParameterT has its own pre-edit and post-edit lists, separate from the MenuT lists
            // of the same names. Each is an ActionListT wrapper, and a null list drops its
            // element.
            get {
                return this.preEditActionListField;
            }
            set {
                this.preEditActionListField = value;
            }
        }
        
        /// <remarks/>
        public ActionListT PostEditActionList {
            get {
                return this.postEditActionListField;
            }
            set {
                this.postEditActionListField = value;
            }
        }
        
        /// <remarks/>
        public double ScalingFactor {
            get {
                return this.scalingFactorField;
            }
            set {
                this.scalingFactorField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ScalingFactorSpecified
        {
            get
            {
                return this.scalingFactorFieldSpecified;
            }
            set
            {
                this.scalingFactorFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public ParameterClassT Class {
            get {
                return this.classField;
            }
            set {
                this.classField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ClassSpecified {
            get {
                return this.classFieldSpecified;
            }
            set {
                this.classFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class UiTemplateT {
        
        /// <summary>
        /// Each of the five template element names maps to its own class, so the runtime type
        /// chooses the element. Here DateTime means DateTimeDataT, unrelated to the DateTime choice
        /// inside VariantT, and String means StringTemplateT, not a plain string.
        /// </summary>
        private object itemField;
        
        private int uiTemplateSizeField;

        /// <summary>
        /// UiTemplateSize is written only when this flag is true. A value of 0 with the flag false
        /// means no size was given, while 0 with the flag true writes an explicit 0.
        /// </summary>
        private bool uiTemplateSizeFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Arithmetic", typeof(NumericTemplateT))]
        [System.Xml.Serialization.XmlElementAttribute("BitEnumeration", typeof(BitEnumerationItemListT))]
        [System.Xml.Serialization.XmlElementAttribute("DateTime", typeof(DateTimeDataT))]
        [System.Xml.Serialization.XmlElementAttribute("Enumeration", typeof(EnumerationItemListT))]
        [System.Xml.Serialization.XmlElementAttribute("String", typeof(StringTemplateT))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        public int UiTemplateSize {
            get {
                return this.uiTemplateSizeField;
            }
            set {
                this.uiTemplateSizeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UiTemplateSizeSpecified
        {
            get
            {
                return this.uiTemplateSizeFieldSpecified;
            }
            set
            {
                this.uiTemplateSizeFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class NumericTemplateT {
        
        /// <summary>
        /// Pairs the numeric data type with an optional list of allowed values, written in that
        /// order; a null Options drops its element.
        /// </summary>
        private NumericDataT dataTypeField;
        
        private VariantOptionListT optionsField;
        
        /// <remarks/>
        public NumericDataT DataType {
            get {
                return this.dataTypeField;
            }
            set {
                this.dataTypeField = value;
            }
        }
        
        /// <remarks/>
        public VariantOptionListT Options {
            get {
                return this.optionsField;
            }
            set {
                this.optionsField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class VariantOptionListT {
        
        /// <summary>
        /// Declared with XmlElement rather than XmlArray, so options are written as repeated Option
        /// elements directly inside the list element, with no extra wrapper, in array order. A null
        /// or empty array writes no Option elements.
        /// </summary>
        private VariantOptionT[] optionField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Option")]
        public VariantOptionT[] Option {
            get {
                return this.optionField;
            }
            set {
                this.optionField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class VariantOptionT : LabelHelpT {
        
        /// <summary>
        /// Each option carries a typed value plus Label and Help inherited from LabelT and
        /// LabelHelpT, so its XML holds Label, then Help, then Value.
        /// </summary>
        private VariantT valueField;
        
        /// <remarks/>
        public VariantT Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VariantOptionT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(UiElementT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MenuT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PluginT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MenuReferenceT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ImageT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(UiElementSizeableT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ParameterT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(GridT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(GraphT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ChartT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DiagramLineT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(WaveformT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SourceT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ActionT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StringOptionT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(InputValueT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EnumerationItemT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BitEnumerationItemT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AxisT))]
    public abstract partial class LabelHelpT : LabelT {
        
        // LabelHelpT is abstract, so the serializer cannot create it directly. The XmlInclude list
        // names the derived classes that may appear where a LabelHelpT is declared, and such an
        // instance is written with an xsi:type attribute naming its class. A new subclass left off
        // this list cannot be written through a LabelHelpT-typed member.
        private string helpField;
        
        /// <remarks/>
        public string Help {
            get {
                return this.helpField;
            }
            set {
                this.helpField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LabelHelpT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VariantOptionT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(UiElementT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MenuT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PluginT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MenuReferenceT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ImageT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(UiElementSizeableT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ParameterT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(GridT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(GraphT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ChartT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DiagramLineT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(WaveformT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SourceT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ActionT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StringOptionT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(InputValueT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EnumerationItemT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BitEnumerationItemT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AxisT))]
    public partial class LabelT {
        
        // Root of the label hierarchy. Its XmlInclude list repeats every subclass, including
        // abstract LabelHelpT, so any of them can be serialized where a LabelT is declared. Label
        // is the first element of every derived class, because base members are written first.
        private string labelField;
        
        /// <remarks/>
        public string Label {
            get {
                return this.labelField;
            }
            set {
                this.labelField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MenuT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PluginT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MenuReferenceT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ImageT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(UiElementSizeableT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ParameterT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(GridT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(GraphT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ChartT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DiagramLineT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(WaveformT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SourceT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ActionT))]
    public partial class UiElementT : LabelHelpT {
        
        private bool visibilityField;

        /// <summary>
        /// Visibility is written only when this flag is true. Every class derived from UiElementT
        /// inherits the pair, including menus, actions, parameters, charts and diagram lines.
        /// </summary>
        private bool visibilityFieldSpecified;
        
        /// <remarks/>
        public bool Visibility {
            get {
                return this.visibilityField;
            }
            set {
                this.visibilityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VisibilitySpecified {
            get {
                return this.visibilityFieldSpecified;
            }
            set {
                this.visibilityFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class MenuT : UiElementT {
        
        /// <summary>
        /// The four action lists are written in this order, before Access and ItemList. Each is an
        /// ActionListT wrapper, and a null list drops its element.
        /// </summary>
        private ActionListT initActionListField;
        
        private ActionListT preEditActionListField;
        
        private ActionListT postEditActionListField;
        
        private ActionListT exitActionListField;
        
        private AccessT accessField;

        /// <summary>
        /// Access is sent only when this flag is true, so the enum's zero value and an omitted
        /// Access cannot be told apart without checking AccessSpecified.
        /// </summary>
        private bool accessFieldSpecified;
        
        /// <summary>
        /// Holds an ordered, mixed sequence of menu contents, written inside one ItemList element
        /// with one child per entry, named by the entry's runtime type. Two names differ from their
        /// classes: MenuReferenceT is written as Menu, and a plain string as Text, so { "Hello",
        /// new SeparatorT() } writes a Text element, then a Separator element. Storing any type not
        /// listed makes serialization fail.
        /// </summary>
        private object[] itemListField;
        
        private MenuStyleT styleField;

        /// <summary>
        /// Style and NodePath are XML attributes on the Menu element rather than child elements.
        /// Style is written only when StyleSpecified is true, while NodePath is written whenever it
        /// is not null.
        /// </summary>
        private bool styleFieldSpecified;
        
        private string nodePathField;
        
        /// <remarks/>
        public ActionListT InitActionList {
            get {
                return this.initActionListField;
            }
            set {
                this.initActionListField = value;
            }
        }
        
        /// <remarks/>
        public ActionListT PreEditActionList {
            get {
                return this.preEditActionListField;
            }
            set {
                this.preEditActionListField = value;
            }
        }
        
        /// <remarks/>
        public ActionListT PostEditActionList {
            get {
                return this.postEditActionListField;
            }
            set {
                this.postEditActionListField = value;
            }
        }
        
        /// <remarks/>
        public ActionListT ExitActionList {
            get {
                return this.exitActionListField;
            }
            set {
                this.exitActionListField = value;
            }
        }

        /// <remarks/>
        public AccessT Access {
            get {
                return this.accessField;
            }
            set {
                this.accessField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AccessSpecified
        {
            get
            {
                return this.accessFieldSpecified;
            }
            set
            {
                this.accessFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Action", typeof(ActionT), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Chart", typeof(ChartT), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ColumnBreak", typeof(ColumnBreakT), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Graph", typeof(GraphT), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Grid", typeof(GridT), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Image", typeof(ImageT), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Menu", typeof(MenuReferenceT), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Parameter", typeof(ParameterT), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Plugin", typeof(PluginT), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("RowBreak", typeof(RowBreakT), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Separator", typeof(SeparatorT), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Text", typeof(string), IsNullable=false)]
        public object[] ItemList {
            get {
                return this.itemListField;
            }
            set {
                this.itemListField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public MenuStyleT Style {
            get {
                return this.styleField;
            }
            set {
                this.styleField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StyleSpecified
        {
            get
            {
                return this.styleFieldSpecified;
            }
            set
            {
                this.styleFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NodePath {
            get {
                return this.nodePathField;
            }
            set {
                this.nodePathField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class ActionListT {
        
        /// <summary>
        /// Each array entry becomes one Action element directly inside the list element, in array
        /// order.
        /// </summary>
        private ActionT[] actionField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Action")]
        public ActionT[] Action {
            get {
                return this.actionField;
            }
            set {
                this.actionField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class ActionT : UiElementT {
        
        /// <summary>
        /// Name and the optional Access and Class come after the inherited Label, Help and
        /// Visibility. Access and Class are each written only when their Specified flag is true, so
        /// an action with AccessSpecified false omits Access even if Access was assigned.
        /// </summary>
        private string nameField;
        
        private AccessT accessField;

        private bool accessFieldSpecified;
        
        private ActionClassT classField;

        private bool classFieldSpecified;
        
        /// <remarks/>
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        public AccessT Access {
            get {
                return this.accessField;
            }
            set {
                this.accessField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AccessSpecified
        {
            get
            {
                return this.accessFieldSpecified;
            }
            set
            {
                this.accessFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public ActionClassT Class {
            get {
                return this.classField;
            }
            set {
                this.classField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ClassSpecified
        {
            get
            {
                return this.classFieldSpecified;
            }
            set
            {
                this.classFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class ChartT : UiElementSizeableT {
        
        /// <summary>
        /// Length and CycleTime are strings typed as nonNegativeInteger in the schema, so the
        /// digits they hold are not bound by the range of a fixed-width CLR integer.
        /// </summary>
        private string lengthField;
        
        private ChartTypeT typeField;
        
        private string cycleTimeField;
        
        private AxisListT axisListField;
        
        /// <summary>
        /// AxisList and SourceList are wrappers whose arrays become repeated Axis and Source
        /// elements; a null wrapper drops its element.
        /// </summary>
        private SourceListT sourceListField;
        
        /// <summary>
        /// Seeds the values the DefaultValue attributes name, so omitted elements read back as
        /// these defaults and equal values are not written. String defaults are compared as text:
        /// Length "600000" is omitted, but "0600000" is written, though numerically equal, because
        /// it does not match. Only a chart type other than Strip is written.
        /// </summary>
        public ChartT() {
            this.lengthField = "600000";
            this.typeField = ChartTypeT.Strip;
            this.cycleTimeField = "1000";
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        [System.ComponentModel.DefaultValueAttribute("600000")]
        public string Length {
            get {
                return this.lengthField;
            }
            set {
                this.lengthField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(ChartTypeT.Strip)]
        public ChartTypeT Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="nonNegativeInteger")]
        [System.ComponentModel.DefaultValueAttribute("1000")]
        public string CycleTime {
            get {
                return this.cycleTimeField;
            }
            set {
                this.cycleTimeField = value;
            }
        }
        
        /// <remarks/>
        public AxisListT AxisList {
            get {
                return this.axisListField;
            }
            set {
                this.axisListField = value;
            }
        }
        
        /// <remarks/>
        public SourceListT SourceList {
            get {
                return this.sourceListField;
            }
            set {
                this.sourceListField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class AxisListT {
        
        /// <summary>
        /// Each array entry becomes one Axis element inside AxisList, in array order.
        /// </summary>
        private AxisT[] axisField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Axis")]
        public AxisT[] Axis {
            get {
                return this.axisField;
            }
            set {
                this.axisField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class AxisT : LabelHelpT {
        
        /// <summary>
        /// Maximum and minimum are VariantT values, each with its own element-name choice. Both are
        /// written before DisplayedRange and Scaling by declaration order, and a null value drops
        /// its element.
        /// </summary>
        private VariantT maximumValueField;
        
        private VariantT minimumValueField;
        
        private AxisTDisplayedRange displayedRangeField;
        
        private ScalingT scalingField;
        
        private string unitField;
        
        /// <summary>
        /// Name is an attribute of the Axis element, while Unit is written as a child element.
        /// </summary>
        private string nameField;
        
        /// <summary>
        /// Matches the Linear DefaultValue on Scaling, so a Linear axis writes no Scaling element,
        /// and an axis read without one comes back Linear.
        /// </summary>
        public AxisT() {
            this.scalingField = ScalingT.Linear;
        }
        
        /// <remarks/>
        public VariantT MaximumValue {
            get {
                return this.maximumValueField;
            }
            set {
                this.maximumValueField = value;
            }
        }
        
        /// <remarks/>
        public VariantT MinimumValue {
            get {
                return this.minimumValueField;
            }
            set {
                this.minimumValueField = value;
            }
        }
        
        /// <remarks/>
        public AxisTDisplayedRange DisplayedRange {
            get {
                return this.displayedRangeField;
            }
            set {
                this.displayedRangeField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(ScalingT.Linear)]
        public ScalingT Scaling {
            get {
                return this.scalingField;
            }
            set {
                this.scalingField = value;
            }
        }
        
        /// <remarks/>
        public string Unit {
            get {
                return this.unitField;
            }
            set {
                this.unitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://fdi.org/2010/client")]
    public partial class AxisTDisplayedRange {
        
        /// <summary>
        /// Both node paths are attributes of the DisplayedRange element. The anonymous type means
        /// the schema declares this element inline inside Axis, with no named type of its own.
        /// </summary>
        private string nodePathViewMinimumField;
        
        private string nodePathViewMaximumField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NodePathViewMinimum {
            get {
                return this.nodePathViewMinimumField;
            }
            set {
                this.nodePathViewMinimumField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NodePathViewMaximum {
            get {
                return this.nodePathViewMaximumField;
            }
            set {
                this.nodePathViewMaximumField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class SourceListT {
        
        /// <summary>
        /// Sources are written as repeated Source elements directly in the list, in array order.
        /// </summary>
        private SourceT[] sourceField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Source")]
        public SourceT[] Source {
            get {
                return this.sourceField;
            }
            set {
                this.sourceField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class SourceT : DiagramLineT {
        
        /// <summary>
        /// A source adds a parameter list to the shared diagram line settings; the inherited
        /// members are written first, then ParameterList.
        /// </summary>
        private ParameterListT parameterListField;
        
        /// <remarks/>
        public ParameterListT ParameterList {
            get {
                return this.parameterListField;
            }
            set {
                this.parameterListField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class ParameterListT {
        
        /// <summary>
        /// Each ParameterT becomes one Parameter element with the same layout menus use, including
        /// the defaults that leave out rw handling and true display flags.
        /// </summary>
        private ParameterT[] parameterField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Parameter")]
        public ParameterT[] Parameter {
            get {
                return this.parameterField;
            }
            set {
                this.parameterField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(WaveformT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SourceT))]
    public abstract partial class DiagramLineT : UiElementT {
        
        /// <summary>
        /// DiagramLineT is abstract; its XmlInclude list lets a member typed as DiagramLineT hold a
        /// SourceT or WaveformT, written with an xsi:type naming the class.
        /// </summary>
        private bool emphasisField;
        
        private string lineColorField;
        
        private LineTypeT lineTypeField;

        /// <summary>
        /// LineType is written only when this flag is true. LineColor, a string, needs no flag
        /// because null already means absent.
        /// </summary>
        private bool lineTypeFieldSpecified;
        
        private DiagramLineTVerticalAxis verticalAxisField;
        
        /// <summary>
        /// The init, refresh and exit action lists are written in this order after VerticalAxis,
        /// and each only when non-null.
        /// </summary>
        private ActionListT initActionListField;
        
        private ActionListT refreshActionListField;
        
        private ActionListT exitActionListField;
        
        /// <summary>
        /// Name is written as an XML attribute of the line element, not as a child element.
        /// </summary>
        private string nameField;
        
        /// <summary>
        /// Assigns false, already a bool's default, to keep the field in line with
        /// DefaultValue(false), so Emphasis is written only when true.
        /// </summary>
        public DiagramLineT() {
            this.emphasisField = false;
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Emphasis {
            get {
                return this.emphasisField;
            }
            set {
                this.emphasisField = value;
            }
        }
        
        /// <remarks/>
        public string LineColor {
            get {
                return this.lineColorField;
            }
            set {
                this.lineColorField = value;
            }
        }
        
        /// <remarks/>
        public LineTypeT LineType {
            get {
                return this.lineTypeField;
            }
            set {
                this.lineTypeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LineTypeSpecified
        {
            get
            {
                return this.lineTypeFieldSpecified;
            }
            set
            {
                this.lineTypeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public DiagramLineTVerticalAxis VerticalAxis {
            get {
                return this.verticalAxisField;
            }
            set {
                this.verticalAxisField = value;
            }
        }
        
        /// <remarks/>
        public ActionListT InitActionList {
            get {
                return this.initActionListField;
            }
            set {
                this.initActionListField = value;
            }
        }
        
        /// <remarks/>
        public ActionListT RefreshActionList {
            get {
                return this.refreshActionListField;
            }
            set {
                this.refreshActionListField = value;
            }
        }
        
        /// <remarks/>
        public ActionListT ExitActionList {
            get {
                return this.exitActionListField;
            }
            set {
                this.exitActionListField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://fdi.org/2010/client")]
    public partial class DiagramLineTVerticalAxis {
        
        /// <summary>
        /// AxisRef is an attribute of the VerticalAxis element; a null value leaves the element
        /// present but without the attribute.
        /// </summary>
        private string axisRefField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AxisRef {
            get {
                return this.axisRefField;
            }
            set {
                this.axisRefField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
    public partial class WaveformT : DiagramLineT {
        
        /// <summary>
        /// Separate from the ParameterT Handling, but with the same rw default.
        /// </summary>
        private HandlingT handlingField;
        
        /// <summary>
        /// WaveformType has no Specified flag or default, so it is always written, even at the
        /// enum's zero value. KeyPointList is dropped when null.
        /// </summary>
        private WaveformTypeT waveformTypeField;
        
        private WaveformKeyPointListT keyPointListField;
        
        /// <summary>
        /// Mirrors DefaultValue(HandlingT.rw): a waveform with rw handling writes no Handling
        /// element, and reading one without it yields rw.
        /// </summary>
        public WaveformT() {
            this.handlingField = HandlingT.rw;
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(HandlingT.rw)]
        public HandlingT Handling {
            get {
                return this.handlingField;
            }
            set {
                this.handlingField = value;
            }
        }
        
        /// <remarks/>
        public WaveformTypeT WaveformType {
            get {
                return this.waveformTypeField;
            }
            set {
                this.waveformTypeField = value;
            }
        }
        
        /// <remarks/>
        public WaveformKeyPointListT KeyPointList {
            get {
                return this.keyPointListField;
            }
            set {
                this.keyPointListField = value;
            }
        }
    }
}
