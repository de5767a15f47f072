/*
 * Opens and closes UIPs through Begin/End pairs: opening takes a function id, context, trace
 * level, country and culture, and closing takes an invoke id; creation and unhandled exceptions
 * are raised as events.
 */
using System;
using System.Globalization;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui
{
	public interface IUipManager
	{
		IAsyncResult BeginOpenDtmUi(Guid functionId, Context context, TraceEventTypes traceLevel, RegionInfo currentCountry, CultureInfo currentCulture, AsyncCallback asyncCallback, object asyncState);
		IUipInfo EndOpenDtmUi(IAsyncResult asyncResult);

		IAsyncResult BeginOpenDtmUiModal(Guid functionId, Context context, TraceEventTypes traceLevel, RegionInfo currentCountry, CultureInfo currentCulture, AsyncCallback asyncCallback, object asyncState);
		/// <summary>
		/// Unlike EndOpenDtmUi, the modal End returns no IUipInfo, so this call hands back no
		/// InvokeId for BeginCloseDtmUi.
		/// </summary>
		void EndOpenDtmUiModal(IAsyncResult asyncResult);

		IAsyncResult BeginCloseDtmUi(InvokeId invokeId, AsyncCallback asyncCallback, object asyncState);
		void EndCloseDtmUi(IAsyncResult asyncResult);

        event EventHandler<UipCreatedEventArgs> UipCreated;

		event UnhandledExceptionEventHandler UnhandledException;
	}
}
