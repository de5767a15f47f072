// Stand-in for the maker's uFDI.Infrastructure framework (frame services a host hands in), which can't be had: see README.md.
using System;
using System.Runtime.Serialization;
using uFDI.Infrastructure.Datatypes;

namespace uFDI.Infrastructure.Frame
{
    public enum TraceEventTypes
    {
        Critical,
        Error,
        Warning,
        Information,
        Verbose,
    }

    public interface ITrace
    {
        void TraceEvent(TraceEventTypes eventType, string classification, string message);
        void TraceData(TraceEventTypes eventType, string classification, string message, params object[] data);
    }

    public interface IAuditTrail
    {
        void Notify(uDTMList<AuditTrail.AuditTrailNotification> auditTrailNotifications, string description, bool isOnlineNotification);
    }

    public interface IUserSettings
    {
        uDTMList<UserSetting> LoadUserSettings();
        void SaveUserSettings(uDTMList<UserSetting> settings);
    }

    [DataContract(Namespace = Ns.Value)]
    public class UserSetting
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }
    }

    /// <summary>A property the host hands to a UIP: a key and its value.</summary>
    [DataContract(Namespace = Ns.Value)]
    public class HostProperty
    {
        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string Value { get; set; }
    }

    /// <summary>Identifies one opened UI.</summary>
    [DataContract(Namespace = Ns.Value)]
    public class InvokeId
    {
        [DataMember]
        public Guid Id { get; set; } = Guid.NewGuid();

        public override bool Equals(object obj) => obj is InvokeId other && other.Id == Id;

        public override int GetHashCode() => Id.GetHashCode();

        public static bool operator ==(InvokeId left, InvokeId right) => Equals(left, right);

        public static bool operator !=(InvokeId left, InvokeId right) => !Equals(left, right);

        public override string ToString() => Id.ToString();
    }

    internal static class Ns
    {
        internal const string Value = "http://fdi.org/2010/stand-in/frame";
    }
}

namespace uFDI.Infrastructure.Frame.AuditTrail
{
    [DataContract(Namespace = Ns.Value)]
    public class AuditTrailNotification
    {
        [DataMember]
        public string NodePath { get; set; }

        [DataMember]
        public string OldValue { get; set; }

        [DataMember]
        public string NewValue { get; set; }
    }
}

namespace uFDI.Infrastructure.Frame.ImportExport
{
    [DataContract(Namespace = Ns.Value)]
    public class InitImportResponse
    {
        [DataMember]
        public uint FileHandle { get; set; }

        [DataMember]
        public string FullyQualifiedFileName { get; set; }

        [DataMember]
        public int SelectedFilterIndex { get; set; }
    }

    [DataContract(Namespace = Ns.Value)]
    public class InitExportResponse
    {
        [DataMember]
        public uint FileHandle { get; set; }

        [DataMember]
        public string FullyQualifiedFileName { get; set; }

        [DataMember]
        public int SelectedFilterIndex { get; set; }
    }
}

namespace uFDI.Infrastructure.Frame.DefaultApplication
{
    public interface IOpenDefaultApplication
    {
        IAsyncResult BeginInitOpenDefaultApplication(string suggestedFileName, AsyncCallback callback, object asyncState);
        uint EndInitOpenDefaultApplication(IAsyncResult asyncResult);
        IAsyncResult BeginWriteOpenDefaultApplication(uint fileHandle, byte[] data, AsyncCallback callback, object asyncState);
        void EndWriteOpenDefaultApplication(IAsyncResult asyncResult);
        IAsyncResult BeginFinishOpenDefaultApplication(uint fileHandle, bool doOpen, AsyncCallback callback, object asyncState);
        void EndFinishOpenDefaultApplication(IAsyncResult asyncResult);
    }
}
