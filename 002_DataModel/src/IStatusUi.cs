/*
 * Status reporting: coded or plain text, percentage or indeterminate progress, and cancel
 * requests.
 */
using System;

namespace Fdi.Ui
{
	public interface IStatusUi
	{
		void ShowStatus(StatusCode statusCode, params string[] arguments);
		void ShowStatus(string statusText);
		void UpdateProgress(bool isIndeteminante, int percentage);

        event EventHandler ProgressCancelRequested;
    }
}
