using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Fdi.Ui.DataModel {
	/// <remarks/>
	[GeneratedCodeAttribute("xsd", "4.6.1055.0")]
	[SerializableAttribute()]
	[XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
	public enum StringDataT {
		
		/// <remarks/>
		ASCII,
		
		/// <remarks/>
		BITSTRING,
		
		/// <remarks/>
		EUC,
		
		/// <remarks/>
		PACKED_ASCII,
		
		/// <remarks/>
		PASSWORD,
		
		/// <remarks/>
		VISIBLE,
		
		/// <remarks/>
		OCTET,

		/// <remarks/>
		Hex,

		/// <remarks/>
		Base64Binary,

		/// <remarks/>
		UtcTime,

		[XmlIgnore]
		Ascii = ASCII,
	}
}
