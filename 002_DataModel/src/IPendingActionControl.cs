/*
 * Closes a pending action asynchronously through a Begin/End pair of calls.
 */
using System;

namespace Fdi.Ui
{
	public interface IPendingActionControl
	{
		IAsyncResult BeginClose(AsyncCallback callback, object asyncState);
		void EndClose(IAsyncResult asyncResult);
    }
}
