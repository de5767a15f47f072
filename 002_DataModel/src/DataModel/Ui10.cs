/*
 * Defines the XML-serializable classes that describe user-interface elements and their content:
 * sizeable grids and graphs, images with links, input value types, enumeration items, string
 * options, and request messages for prompts, selections, buttons and acknowledgements. Every class
 * maps into one shared XML namespace and holds data only, with no behaviour beyond constructor
 * defaults. Several members are paired with an XmlIgnore'd bool ending in Specified; XmlSerializer
 * sets that flag when it reads the member and checks it before writing, so a value whose flag is
 * false is not written. Members declared with several XmlElement attributes are choices: the
 * element name picks the runtime type when reading, and the runtime type picks the element name
 * when writing. An object of an unlisted type makes serialization fail. The empty break, separator
 * and notification classes serialize as bare elements.
 */
namespace Fdi.Ui.DataModel
{
	/// <remarks/>
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(ParameterT))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(GridT))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(GraphT))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(ChartT))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
    public class UiElementSizeableT : UiElementT
    {
        /// <remarks/>
		public SizeT Height { get; set; }
		
		/// <remarks/>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool HeightSpecified { get; set; }
		
		/// <remarks/>
		public SizeT Width { get; set; }
		
		/// <remarks/>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool WidthSpecified { get; set; }
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string NodePath { get; set; }
    }

    /// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class GridT : UiElementSizeableT
	{
		/// <remarks/>
		public GridT()
		{
			// XmlSerializer does not write a member whose value equals its DefaultValue attribute,
			// and it leaves the member untouched when the element is absent on reading, so the
			// constructor must assign the same value as the attribute. A grid with Handling at rw
			// is written without a Handling element, and reading that output back gets rw from
			// this line. If the attribute and the constructor ever differ, a round trip silently
			// changes the value. Without this line, an omitted element would leave the enum at its
			// zero value.
			this.Handling = HandlingT.rw;
			// Orientation is paired the same way. A grid written with Vertical carries no
			// Orientation element, and reading it relies on this assignment to get Vertical back.
			// Any other orientation is written out explicitly and replaces this value during
			// deserialization.
			this.Orientation = OrientationT.Vertical;
		}

		/// <remarks/>
		[System.ComponentModel.DefaultValueAttribute(HandlingT.rw)]
		public HandlingT Handling { get; set; }

		/// <remarks/>
		[System.ComponentModel.DefaultValueAttribute(OrientationT.Vertical)]
		public OrientationT Orientation { get; set; }
		
		/// <remarks/>
		public VectorListT VectorList { get; set; }
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class VectorListT
	{		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("Vector")]
		public VectorT[] Vector { get; set; }
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class VectorT
	{
		/// <remarks/>
		public string Heading { get; set; }
		
		/// <remarks/>
		public VectorTItems Items { get; set; }
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class VectorTItems
	{		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("Parameter", typeof(ParameterT))]
		[System.Xml.Serialization.XmlElementAttribute("Value", typeof(VariantT))]
		public object[] Items { get; set; }
	}

	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class GraphT : UiElementSizeableT
	{
		/// <remarks/>
		public GraphT()
		{
			// CycleTime is a string because it is mapped to xs:nonNegativeInteger, which
			// XmlSerializer carries as text rather than as a bounded integer type. The
			// DefaultValue check compares the text, so only exactly "0" is omitted on writing,
			// while a value such as "00" or "5" is written. This assignment makes a graph read
			// without a CycleTime element hold "0" instead of null, which matches what was
			// written.
			this.CycleTime = "0";
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute(DataType = "nonNegativeInteger")]
		[System.ComponentModel.DefaultValueAttribute("0")]
		public string CycleTime { get; set; }
		
		/// <remarks/>
		public AxisListT AxisList { get; set; }
		
		/// <remarks/>
		public GraphTHorizontalAxis HorizontalAxis { get; set; }
		
		/// <remarks/>
		public WaveformListT WaveformList { get; set; }
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class GraphTHorizontalAxis
	{		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string AxisRef { get; set; }
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class WaveformListT
	{	
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("Waveform")]
		public WaveformT[] Waveform { get; set; }
	}

	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class ColumnBreakT
	{
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class ImageT : UiElementT
	{
		/// <remarks/>
		public ImageT()
		{
			// Inline, AlignLeft and AlignRight default to false both here and in their
			// DefaultValue attributes, so only a flag that is true appears in the XML. On reading,
			// an absent flag stays false through these assignments. A change to one of those
			// attributes needs the matching change here, or round trips will flip the flag.
			this.Inline = false;
			// Nothing in these classes keeps AlignLeft and AlignRight from both being true; in
			// that case both flag elements are written.
			this.AlignLeft = false;
			// An image written with only AlignRight set emits just that one of the three flag
			// elements. On reading, the other two fall back to false here.
			this.AlignRight = false;
		}
		
		/// <remarks/>
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool Inline { get; set; }
		
		/// <remarks/>
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool AlignLeft { get; set; }
		
		/// <remarks/>
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool AlignRight { get; set; }

		/// <remarks/>
		public ImageTLink Link { get; set; }
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string NodePath { get; set; }
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class ImageTLink
	{		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("Action", typeof(ActionT))]
		[System.Xml.Serialization.XmlElementAttribute("Menu", typeof(MenuReferenceT))]
		[System.Xml.Serialization.XmlElementAttribute("Plugin", typeof(PluginT))]
		public UiElementT Item { get; set; }
	}

	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class MenuReferenceT : UiElementT
	{
		/// <remarks/>
		public bool Review { get; set; }
		
		/// <remarks/>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool ReviewSpecified { get; set; }
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public MenuStyleT Style { get; set; }
		
		/// <remarks/>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool StyleSpecified { get; set; }
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string NodePath { get; set; }
	}

	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class PluginT : UiElementT
	{
		/// <remarks/>
		public string Identifier { get; set; }
	}

	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class RowBreakT
	{
	}

	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class SeparatorT
	{
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class StringOptionT : LabelHelpT
	{
		/// <remarks/>
		public string Value { get; set; }
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class InputValueT : LabelHelpT
	{		
		/// <remarks/>
		public VariantT InitialValue { get; set; }
		
		/// <remarks/>
		public InputValueTypeT Type { get; set; }
	}

	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class InputValueTypeT
	{		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("BitEnumeration", typeof(BitEnumerationItemListT))]
		[System.Xml.Serialization.XmlElementAttribute("DateTimeType", typeof(DateTimeDataT))]
		[System.Xml.Serialization.XmlElementAttribute("Enumeration", typeof(EnumerationItemListT))]
		[System.Xml.Serialization.XmlElementAttribute("NumericType", typeof(NumericDataT))]
		[System.Xml.Serialization.XmlElementAttribute("StringType", typeof(StringT))]
		public object Item { get; set; }
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class BitEnumerationItemListT
	{		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("BitEnumerationItem")]
		public BitEnumerationItemT[] BitEnumerationItem { get; set; }
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class BitEnumerationItemT : LabelHelpT
	{
		/// <remarks/>
		public ulong Value { get; set; }
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class EnumerationItemListT
	{		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("EnumerationItem")]
		public EnumerationItemT[] EnumerationItem { get; set; }
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class EnumerationItemT : LabelHelpT
	{
		/// <remarks/>
		public ulong Value { get; set; }
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class StringT
	{
		/// <remarks/>
		public StringDataT DataType { get; set; }
		
		/// <remarks/>
		public uint Length { get; set; }
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class StringTemplateT
	{
		/// <remarks/>
		public StringDataT DataType { get; set; }
		
		/// <remarks/>
		public StringOptionListT Options { get; set; }
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class StringOptionListT
	{
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("Option")]
		public StringOptionT[] Option { get; set; }
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class InputRequestT
	{		
		/// <remarks/>
		public string Prompt { get; set; }

		/// <remarks/>
		public InputValueT InputValue { get; set; }
	}

	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class OptionListT
	{
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("Option")]
		public LabelT[] Option { get; set; }
	}

	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class SelectionRequestT
	{		
		/// <remarks/>
		public string Prompt { get; set; }
		
		/// <remarks/>
		public OptionListT OptionList { get; set; }
	}

	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class ButtonListT
	{
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("Button")]
		public LabelT[] Button { get; set; }
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class UidRequestT
	{		
		/// <remarks/>
		public string UidRef { get; set; }
		
		/// <remarks/>
		public ButtonListT ButtonList { get; set; }
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class AcknowledgementRequestT
	{
		/// <remarks/>
		public string Message { get; set; }
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class AbortingNotificationT
	{		
	}

}
