/*
 * Asynchronous initialization contract whose completion is reported to a continuation taking an
 * Exception.
 */
using System;

namespace Fdi.Ui.Common
{
	internal interface IAsyncInitialization
	{
		void Initialize(Action<Exception> continuation);
	}
}
