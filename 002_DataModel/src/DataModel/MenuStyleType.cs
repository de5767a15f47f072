using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Fdi.Ui.DataModel {
	/// <remarks/>
	[GeneratedCodeAttribute("xsd", "4.6.1055.0")]
	[SerializableAttribute()]
	[XmlTypeAttribute(Namespace = "http://fdi.org/2010/client")]
	public enum MenuStyleT {
		
		/// <remarks/>
		Menu,
		
		/// <remarks/>
		Group,
		
		/// <remarks/>
		Page,
		
		/// <remarks/>
		Table,
		
		/// <remarks/>
		Window,
		
		/// <remarks/>
		Dialog,
		
		/// <remarks/>
		Record,
		
		/// <remarks/>
		Collection,
		
		/// <remarks/>
		ItemArray,
		
		/// <remarks/>
		EditDisplay,

		/// <remarks/>
		None,

		/// <remarks/>
		MenuWithSideTreeView,

		/// <remarks/>
		INLINE,

		/// <remarks/>
		InfoGroup,

		/// <remarks/>
		MenuItem,

		/// <remarks/>
		PageGroup,

		/// <remarks/>
		Panel,

		/// <remarks/>
		TabGroup,

		/// <remarks/>
		TableGroup,

		/// <remarks/>
		Tabsheet,

		/// <remarks/>
		Toolbar,

		[XmlIgnore]
		MENU = Menu,
	}
}
