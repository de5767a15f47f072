using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Fdi.Ui.DataModel {
	/// <remarks/>
	[GeneratedCodeAttribute("xsd", "4.6.1055.0")]
	[SerializableAttribute()]
	[XmlTypeAttribute(Namespace = "http://fdi.org/2010/client", IncludeInSchema = false)]
	public enum FdiVariantType
	{
        
		/// <remarks/>
		Boolean,
        
		/// <remarks/>
		Date,
        
		/// <remarks/>
		DateTime,
        
		/// <remarks/>
		Double,
        
		/// <remarks/>
		Duration,
        
		/// <remarks/>
		Float,
        
		/// <remarks/>
		Integer,
        
		/// <remarks/>
		String,
        
		/// <remarks/>
		Time,
        
		/// <remarks/>
		UnsignedInteger,

		/// <remarks/>
		None,
    }
}
