using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Fdi.Ui.DataModel {
	/// <remarks/>
	[Flags()]
	[GeneratedCodeAttribute("xsd", "4.6.1055.0")]
	[SerializableAttribute()]
	[XmlTypeAttribute(Namespace="http://fdi.org/2010/client")]
	public enum ActionClassT {
		
		/// <remarks/>
		ALARM = 1,
		
		/// <remarks/>
		ANALOG_OUTPUT = 2,
		
		/// <remarks/>
		COMPUTATION = 4,
		
		/// <remarks/>
		CONTAINED = 8,
		
		/// <remarks/>
		CORRECTION = 16,
		
		/// <remarks/>
		DEVICE = 32,
		
		/// <remarks/>
		SPECIALIST = 64,
		
		/// <remarks/>
		DIAGNOSTIC = 128,
		
		/// <remarks/>
		DISCRETE = 256,
		
		/// <remarks/>
		FREQUENCY = 512,
		
		/// <remarks/>
		HART = 1024,
		
		/// <remarks/>
		INPUT = 2048,
		
		/// <remarks/>
		LOCAL_DISPLAY = 4096,
		
		/// <remarks/>
		OPERATE = 8192,
		
		/// <remarks/>
		OUTPUT = 16384,
		
		/// <remarks/>
		SERVICE = 32768,
		
		/// <remarks/>
		TUNE = 65536,
	}
}
