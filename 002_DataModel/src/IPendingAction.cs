/*
 * Handles one action request in Begin/End style: Begin takes the request UID, edit context, trace
 * level, context and view factory, and End returns a string.
 */
using System;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui
{
	public interface IPendingAction
	{
		IAsyncResult BeginHandleActionRequest(
			string actionRequestUid,
			IEditContext editContext,
			TraceEventTypes traceLevel,
			Context context,
			View.ViewsFactory customViewFactory,
			AsyncCallback asyncCallback,
			Object asyncState);

		string EndHandleActionRequest(IAsyncResult asyncResult);

		IAsyncResult BeginShowError(
			string errorMessage,
			AsyncCallback asyncCallback,
			Object asyncState);

		void EndShowError(IAsyncResult asyncResult);

		event EventHandler AbortRequestedByUser;

		/// <summary>
		/// Reports whether execution succeeded; user aborts arrive separately through
		/// AbortRequestedByUser.
		/// </summary>
		void ActionExecutionFinished(bool executionSucceeded);
	}
}
