/*
 * Edit session over a device model: it reports whether changes exist, commits or reverts them
 * through Begin/End pairs, invokes pending actions on nodes, is told when its UI closes and raises
 * ActionEnabled.
 */
using System;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui
{
	public interface IEditContext
	{
		IAccessControl AccessControl { get; }
		IDeviceModel DeviceModel { get; }
		bool HasChanges { get; }
		void InvokeAction(NodeSpecifier node, IPendingAction pendingAction);
		IAsyncResult BeginCommit(AsyncCallback asyncCallback, object state);
		void EndCommit(IAsyncResult asyncResult);
		IAsyncResult BeginRevert(AsyncCallback asyncCallback, object state);
		void EndRevert(IAsyncResult asyncResult);
		void UiClosed();

		event ActionButtonDelegate ActionEnabled;
	}
}
