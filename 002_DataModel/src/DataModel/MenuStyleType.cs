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
		MenuItem,

		// The names the views resolve a menu reference to (LayoutUpdateHandler) are the styles of the UID schema
		// whose view model and view the engine creates for them (MenuLayoutViewModel.CreateChildMenuViewModelAndView).
		[XmlIgnore]
		InfoGroup = Group,

		[XmlIgnore]
		PageGroup = Collection,

		[XmlIgnore]
		Panel = Dialog,

		[XmlIgnore]
		TabGroup = Record,

		[XmlIgnore]
		TableGroup = ItemArray,

		[XmlIgnore]
		Tabsheet = EditDisplay,

		[XmlIgnore]
		Toolbar = Menu,

		[XmlIgnore]
		MENU = Menu,
	}
}
