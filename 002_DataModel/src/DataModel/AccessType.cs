using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Fdi.Ui.DataModel {
	/// <remarks/>
	[GeneratedCodeAttribute("xsd", "4.6.1055.0")]
	[SerializableAttribute()]
	[XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	public enum AccessT {
		
		/// <remarks/>
		ONLINE,
		
		/// <remarks/>
		OFFLINE,

		/// <remarks/>
		disable,

		/// <remarks/>
		NONE,

		/// <remarks/>
		ro,
	}
}
