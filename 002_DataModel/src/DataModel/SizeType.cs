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
	}
}
