/*
 * Describes graph waveforms for XML serialization: an abstract waveform type with five concrete
 * shapes, the value vectors they hold, and per-element numeric settings such as ranges, pre- and
 * post-edit actions, scaling and formats. WaveformTypeT is abstract and lists its subclasses with
 * XmlInclude, so XmlSerializer can write any of them where the base type is declared; it marks the
 * element with xsi:type and uses that mark to pick the subclass on reading. The XY and key-point
 * shapes carry both X and Y vectors. The YT shape carries Y values plus Xinitial and Xincrement,
 * and the vertical and horizontal shapes carry one vector each. Unlike the flat repeated lists
 * elsewhere, WaveformVectorElementList is wrapped in its own container element holding
 * WaveformVectorElement children.
 */
namespace Fdi.Ui.DataModel
{
	/// <remarks/>
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(WaveformKeyPointListT))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(WaveformTypeXYT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(WaveformTypeYTT))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(WaveformTypeVerticalT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(WaveformTypeHorizontalT))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
    public abstract class WaveformTypeT
    {
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
    [System.Serializable()]
    public class WaveformKeyPointListT : WaveformTypeT
    {
        /// <remarks/>
        public WaveformVectorT Xvalues { get; set; }

		/// <remarks/>
		public WaveformVectorT Yvalues { get; set; }
    }

	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class WaveformVectorT
	{
		/// <remarks/>
		[System.Xml.Serialization.XmlArrayItemAttribute("WaveformVectorElement", IsNullable = false)]
		public WaveformVectorElementT[] WaveformVectorElementList { get; set; }

        /// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string DataArrayNodePath { get; set; }
	}

	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class WaveformVectorElementT
	{
        /// <remarks/>
		public WaveformVectorElementT()
		{
			// DataType and Handling get the same values as their DefaultValue attributes. An
			// element written with SignedInteger and rw therefore omits both, and reading it back
			// restores them here instead of leaving each enum at its zero value.
			this.DataType = NumericDataT.SignedInteger;
			// Any handling other than rw is written explicitly and replaces this value on reading.
			// ScalingFactor has no default; it is written only when ScalingFactorSpecified is
			// true, so a factor set without that flag is not written.
			this.Handling = HandlingT.rw;
		}

		/// <remarks/>
		[System.ComponentModel.DefaultValueAttribute(NumericDataT.SignedInteger)]
		public NumericDataT DataType { get; set; }

        /// <remarks/>
		public RangeListT RangeList { get; set; }

        /// <remarks/>
		[System.ComponentModel.DefaultValueAttribute(HandlingT.rw)]
		public HandlingT Handling { get; set; }

        /// <remarks/>
		public ActionListT PreEditActionsList { get; set; }

        /// <remarks/>
		public ActionListT PostEditActionsList { get; set; }

        /// <remarks/>
		public double ScalingFactor { get; set; }

        /// <remarks/>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool ScalingFactorSpecified { get; set; }

        /// <remarks/>
		public string DisplayFormat { get; set; }

        /// <remarks/>
		public string EditFormat { get; set; }
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class RangeListT
	{
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("Range")]
		public RangeT[] Range { get; set; }
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class RangeT
	{
		/// <remarks/>
		public VariantT MinimumValue { get; set; }
		
		/// <remarks/>
		public VariantT MaximumValue { get; set; }
	}
	
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class WaveformTypeXYT : WaveformTypeT
	{
		/// <remarks/>
		public WaveformVectorT Xvalues { get; set; }

		/// <remarks/>
		public WaveformVectorT Yvalues { get; set; }
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute(DataType = "nonNegativeInteger")]
		public string NumberOfPoints { get; set; }
	}

	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class WaveformTypeYTT : WaveformTypeT
	{
		/// <remarks/>
		public WaveformVectorT Yvalues { get; set; }
		
		/// <remarks/>
		public VariantT Xinitial { get; set; }
		
		/// <remarks/>
		public VariantT Xincrement { get; set; }

		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute(DataType = "nonNegativeInteger")]
		public string NumberOfPoints { get; set; }
	}
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class WaveformTypeVerticalT : WaveformTypeT
	{
		/// <remarks/>
		public WaveformVectorT Xvalues { get; set; }
	}
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	[System.Serializable()]
	public class WaveformTypeHorizontalT : WaveformTypeT
	{
		/// <remarks/>
		public WaveformVectorT Yvalues { get; set; }
	}

}
