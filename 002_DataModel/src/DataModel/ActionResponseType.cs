using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Fdi.Ui.DataModel {
	/// <remarks/>
	[GeneratedCodeAttribute("xsd", "4.6.1055.0")]
	[SerializableAttribute()]
	[XmlTypeAttribute(Namespace="http://fdi.org/2010/client", IncludeInSchema=false)]
	public enum ActionResponseType {
		
		/// <remarks/>
		AbortResponse,
		
		/// <remarks/>
		AbortingNotificationConfirmation,
		
		/// <remarks/>
		AcknowledgementResponse,
		
		/// <remarks/>
		DelayMessageResponse,
		
		/// <remarks/>
		InfoResponse,
		
		/// <remarks/>
		InputResponse,
		
		/// <remarks/>
		ParameterInputResponse,
		
		/// <remarks/>
		SelectionResponse,
		
		/// <remarks/>
		UidResponse,
	}
}
