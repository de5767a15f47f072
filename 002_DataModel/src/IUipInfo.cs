/*
 * Describes one opened UIP: function id, context, modality, title, trace level, device access, WCF
 * service host, host process, status, invoke id and callback proxy, with events for status changes
 * and crashes.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui
{
	public interface IUipInfo
	{
		System.Guid FunctionId { get; }

		Context Context { get; }

		bool IsModal { get; }

		string Title { get; }

		TraceEventTypes TraceLevel { get; set; }

		IDeviceAccess DeviceAccess { get; }

		ServiceHost UipServiceHost { get; }

		Process UipHostProcess { get; }

		UipStatus Status { get; }

		InvokeId InvokeId { get; }

		event EventHandler StatusChanged;
		
		event EventHandler UipCrashed;

		DefaultUipManager.IUipServiceCallbackContract UipServiceCallbackProxy { get; }
	}

	/// <summary>
	/// Values reported by Status, declared from None (0) through Disposed (5).
	/// </summary>
	public enum UipStatus
	{
		None,
		Created,
		Operational,
		Deactivating,
		Deactivated,
		Disposed
	}
}
