// Stand-in for the maker's uFDI.Infrastructure framework (DTM UI contracts), which can't be had: see README.md.
using System;
using System.Runtime.Serialization;
using uFDI.Infrastructure.Datatypes;

namespace uFDI.Infrastructure.Dtm.Ui
{
    /// <summary>The context a UI works in.</summary>
    public enum Context
    {
        Online,
        Offline,
        ONLINE,
        Immediate,
        Maint,
        Operational,
        Operator,
        Server,
    }

    public enum StandardActionId
    {
        ok,
        apply,
        OK = ok,
        APPLY = apply,
        cancel,
        CANCEL = cancel,
    }

    [DataContract(Namespace = "http://fdi.org/2010/stand-in/dtmui")]
    public class StandardActionItem
    {
        [DataMember]
        public StandardActionId ActionId { get; set; }

        [DataMember]
        public bool Enabled { get; set; }
    }

    [DataContract(Namespace = "http://fdi.org/2010/stand-in/dtmui")]
    public class ApplicationSpecificActionItem
    {
        [DataMember]
        public string ActionId { get; set; }

        [DataMember]
        public string Label { get; set; }

        [DataMember]
        public string Descriptor { get; set; }

        [DataMember]
        public bool Enabled { get; set; }
    }

    public delegate void AppSpecificActionItemEventHandler(uDTMList<ApplicationSpecificActionItem> newActionItemSet);

    public interface IStandardActions
    {
        uDTMList<StandardActionItem> ActionItemSet { get; }
        event Action<uDTMList<StandardActionItem>> StandardActionItemSetChanged;
        IAsyncResult BeginInvokeStandardAction(StandardActionId actionId, AsyncCallback callback, object asyncState);
        void EndInvokeStandardAction(IAsyncResult asyncResult);
    }

    public interface IApplicationSpecificActions
    {
        uDTMList<ApplicationSpecificActionItem> ApplicationSpecificActionItemSet { get; }
        event AppSpecificActionItemEventHandler ApplicationSpecificActionItemSetChanged;
        IAsyncResult BeginInvokeApplicationSpecificAction(string actionId, AsyncCallback callback, object asyncState);
        void EndInvokeApplicationSpecificAction(IAsyncResult asyncResult);
    }
}
