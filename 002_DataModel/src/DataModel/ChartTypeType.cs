using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Fdi.Ui.DataModel {
	/// <remarks/>
	[GeneratedCodeAttribute("xsd", "4.6.1055.0")]
	[SerializableAttribute()]
	[XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	public enum ChartTypeT {
		
		/// <remarks/>
		Gauge,
		
		/// <remarks/>
		HorizontalBar,
		
		/// <remarks/>
		Scope,
		
		/// <remarks/>
		Strip,
		
		/// <remarks/>
		Sweep,
		
		/// <remarks/>
		VerticalBar,

		/// <remarks/>
		HistoryChart,

		/// <remarks/>
		OverLay,
	}
}
