/*
 * Lists what a client site supplies: an asynchronous Begin/End pair that fetches startup info by
 * function id, plus a default-application opener, an audit trail, a trace sink and a version.
 */
using System;
using uFDI.Infrastructure.Frame.DefaultApplication;

namespace Fdi.Ui
{
    public interface IDefaultUipManagerClientSite
    {
        System.IAsyncResult BeginGetUipStartupInfo(Guid functionId, System.AsyncCallback asyncCallback, object asyncState);
        UipStartupInfo EndGetUipStartupInfo(System.IAsyncResult asyncResult);

        uFDI.Infrastructure.Frame.DefaultApplication.IOpenDefaultApplication OpenDefaultApplication { get; }

        uFDI.Infrastructure.Frame.IAuditTrail AuditTrail { get; }

        uFDI.Infrastructure.Frame.ITrace Trace { get; }

        System.Version Version { get; }
    }
}
