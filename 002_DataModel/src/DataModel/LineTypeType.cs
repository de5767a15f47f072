using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Fdi.Ui.DataModel {
	/// <remarks/>
	[GeneratedCodeAttribute("xsd", "4.6.1055.0")]
	[SerializableAttribute()]
	[XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	public enum LineTypeT {
		
		/// <remarks/>
		Data,
		
		/// <remarks/>
		Data0,
		
		/// <remarks/>
		Data1,
		
		/// <remarks/>
		Data2,
		
		/// <remarks/>
		Data3,
		
		/// <remarks/>
		Data4,
		
		/// <remarks/>
		Data5,
		
		/// <remarks/>
		Data6,
		
		/// <remarks/>
		Data7,
		
		/// <remarks/>
		Data8,
		
		/// <remarks/>
		Data9,
		
		/// <remarks/>
		LowLimit,
		
		/// <remarks/>
		LowLowLimit,
		
		/// <remarks/>
		HighLimit,
		
		/// <remarks/>
		HighHighLimit,
		
		/// <remarks/>
		Transparent,

		/// <remarks/>
		ArrowLine,

		/// <remarks/>
		BottomUnsafe,

		/// <remarks/>
		DashDot1,

		/// <remarks/>
		DashDot2,

		/// <remarks/>
		DashDot3,

		/// <remarks/>
		DashDot4,

		/// <remarks/>
		DashDotLine,

		/// <remarks/>
		DashLine,

		/// <remarks/>
		DotLine,

		/// <remarks/>
		DotLine2,

		/// <remarks/>
		HighBand,

		/// <remarks/>
		LongDashLine,

		/// <remarks/>
		LowBand,

		/// <remarks/>
		ShortDashDotLine,

		/// <remarks/>
		ShortDashLine,

		/// <remarks/>
		ShortDashLongDashLine,

		/// <remarks/>
		ShortDashShortDashLine,

		/// <remarks/>
		SolidLine,

		/// <remarks/>
		TopUnsafe,
	}
}
