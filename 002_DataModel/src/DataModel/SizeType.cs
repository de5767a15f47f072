using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Fdi.Ui.DataModel {
	/// <remarks/>
	[GeneratedCodeAttribute("xsd", "4.6.1055.0")]
	[SerializableAttribute()]
	[XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
	public enum SizeT {
		
		/// <remarks/>
		XXX_SMALL,
		
		/// <remarks/>
		XX_SMALL,
		
		/// <remarks/>
		X_SMALL,
		
		/// <remarks/>
		SMALL,
		
		/// <remarks/>
		MEDIUM,
		
		/// <remarks/>
		LARGE,
		
		/// <remarks/>
		X_LARGE,
		
		/// <remarks/>
		XX_LARGE,

		/// <remarks/>
		Regular,

		/// <remarks/>
		Big,

		/// <remarks/>
		Double,

		/// <remarks/>
		Extra,

		/// <remarks/>
		Half,

		/// <remarks/>
		Quarter,

		/// <remarks/>
		Single,

		/// <remarks/>
		Twin,

		[XmlIgnore]
		XXXSmall = XXX_SMALL,

		[XmlIgnore]
		XXSmall = XX_SMALL,

		[XmlIgnore]
		XSmall = X_SMALL,

		[XmlIgnore]
		Small = SMALL,

		[XmlIgnore]
		Medium = MEDIUM,

		[XmlIgnore]
		Large = LARGE,

		[XmlIgnore]
		XLarge = X_LARGE,

		[XmlIgnore]
		XXLarge = XX_LARGE,
	}
}
