using System;
using System.IO.Pipes;
using System.Linq;
using System.Security;
using System.Security.Principal;
using System.ServiceModel;
using System.Windows;
using Microsoft.Win32.SafeHandles;

namespace Fdi.Ui.DefaultUipManager
{
	/// <summary>
	/// Concrete instantiating UIP Service.
    /// </summary>
	/// <remarks>
	/// 	<para>UIP (User Interface Process) is a process of the application Presentation Layer responsible for
	///		handling all User Interface needs of other layers.</para>
	///		<para>Complete WCF binding specification for communication between UIP Manager (server process) and 
	///		UIP (client process) is following:</para>
	///		<code>
	///			&lt;?xml version="1.0" encoding="utf-8"?&gt;
	///			&lt;configuration xmlns="http://schemas.microsoft.com/.NetConfiguration/v2.0"&gt;
	///				&lt;system.serviceModel&gt;
	///					&lt;bindings&gt;
	///						&lt;netNamedPipeBinding&gt;
	///							&lt;binding name="onmServerToUipBinding" closeTimeout="00:02:00" openTimeout="00:02:00" receiveTimeout="00:00:00" sendTimeout="00:00:01800" hostNameComparisonMode="StrongWildcard" transactionFlow="false" transferMode="Buffered" transactionProtocol="OleTransactions" listenBacklog="10" maxBufferPoolSize="524288" maxBufferSize="4194304" maxConnections="50" maxReceivedMessageSize="4194304"&gt;
	///								&lt;security mode="Transport"&gt;
	///									&lt;message clientCredentialType="Windows" /&gt;
	///									&lt;transport protectionLevel="EncryptAndSign" /&gt;
	///								&lt;/security&gt;
	///							&lt;/binding&gt;
	///						&lt;/netNamedPipeBinding&gt;
	///					&lt;/bindings&gt;
	///				&lt;/system.serviceModel&gt;
	///			&lt;/configuration&gt;
	///		</code>
	///		<para>Tha matter is that the complex callback channel (from UIP Service to UIP proxy) of the UIP is implemented using <c>net.NamedPipe</c> protocol which has its limitations. 
	///		The most important limitations, from the design point of view, are the communication session timeout and message size limits. 
	///		UIP deals with potentially limitless Channel Parameters. Channel Parameters are treated as generic <c>object</c> objects. 
	///		Channel Parameters messages can be huge and their size can't be known beforehand therefore
	///		message size limits (<c>maxBufferSize</c> and <c>maxReceivedMessageSize</c> binding properties) need to set to the maximum possible value.
	///		Interaction between Ui controls is synchronous therefore there might be scenarios with very long user action and as a result very long communication session. 
	///		Examples of such scenarios are: valuation of Offer Options (modal dialog boxes) on the server host and remote desktop unlock.
	///		The communication session is also an opened bidirectional Named Pipes channel.
	///		All above makes Named Pipes channel timeout (<c>sendTimeout</c> binding property) very long as well.
	///		On the other hand, UIP Manager (server process) doesn't need timeout because it doesn't have any communication-awareness implemented: 
	///		It delivers <c>Action</c> to <c>UipProxy</c> using default constructor <c>UipProxy()</c>, does not monitor proxy-UIP communication status, does not observe communication faults
	///		and exits gracefully after it detects that UIP has exited. 
	///		The latter is designed using Microsoft <c>Job Objects</c> service and killing on timeout is implemented in UIP Proxy.
	///		Thus WCF client timeout (<c>closeTimeout</c> and <c>receiveTimeout</c> binding properties) are not important for the project.
	///		WCF Settings are left to default.
	///		</para>
	///		<para>WCF binding from UIP Service to UIPs is not defined at design time.
	///		UIP Manager specifies binding to use via <see cref="ServiceHost.AddServiceEndpoint"/> method.</para>
	/// </remarks>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public class UipService : UipServiceBase
	{
		#region Constructors

		/// <summary>
		/// Creates a new instance of <see cref="UipService"/> class.
		/// </summary>
		/// <param name="uipInfo">UIP information.</param>
		public UipService(IUipInfo uipInfo)
			: base(uipInfo)
		{
		}

		#endregion // Constructors.

		#region Internal and private methods

		/// <summary>
		/// The class attributes make one service object serve every call concurrently, and
		/// operations run on WCF threads rather than the UI thread, so the base class posts UI work
		/// to the dispatcher itself. The base class calls this method from BeginInitialize with
		/// OperationContext.Current, so it is only valid while a duplex service operation is
		/// executing.
		/// </summary>
		protected override IUipServiceCallbackContract GetCallbackChannel(OperationContext operationContext)
		{
			// The type argument must match the callback contract of the duplex service contract.
			// The proxy returned here is the one later used to push data change notifications to
			// the UIP process.
			return operationContext.GetCallbackChannel<IUipServiceCallbackContract>();
		}

		#endregion // Internal and private methods.
	}

}
