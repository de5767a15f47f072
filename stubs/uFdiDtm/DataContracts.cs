// Stand-in for the maker's uFdiDtm framework (package, edit-context, up/download and response data contracts), which can't be had: see README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using uFDI.Infrastructure;
using uFDI.Infrastructure.DeviceAccess;
using uFdiDtm.DataContracts.Catalog;
using uFdiDtm.DataContracts.PackageInstanceManagement;

namespace uFdiDtm.Common
{
    public enum LicenseType
    {
        trial,
    }

    /// <summary>A loaded package: the device instance made from it and its catalogue entry.</summary>
    public class PackageInfo
    {
        internal PackageInfo(PackageInstanceInfo instanceInfo, CatalogItem catalogItem)
        {
            InstanceInfo = instanceInfo;
            CatalogItem = catalogItem;
        }

        public PackageInstanceInfo InstanceInfo { get; }

        public CatalogItem CatalogItem { get; }
    }
}

namespace uFdiDtm.DataContracts.PackageInstanceManagement
{
    public class PackageInstanceInfo
    {
        internal PackageInstanceInfo(string instanceId, List<EntryPoint> entryPoints, uFdiDtm.Common.LicenseType licenseType)
        {
            InstanceId = instanceId;
            EntryPoints = entryPoints;
            LicenseType = licenseType;
        }

        public string InstanceId { get; }

        /// <summary>The root menus (UID nodes) the package offers.</summary>
        public List<EntryPoint> EntryPoints { get; }

        public uFdiDtm.Common.LicenseType LicenseType { get; }
    }

    public class EntryPoint
    {
        internal EntryPoint(string nodePath)
        {
            NodePath = nodePath;
        }

        public string NodePath { get; }
    }
}

namespace uFdiDtm.DataContracts.Catalog
{
    public class CatalogItem
    {
        private readonly string _DeviceName;

        internal CatalogItem(string packageId, string deviceName, string manufacturerName, string version)
        {
            PackageId = packageId;
            _DeviceName = deviceName;
            ManufacturerName = manufacturerName;
            Version = version;
        }

        public string PackageId { get; }

        public string ManufacturerName { get; }

        public string Version { get; }

        public string GetDeviceName()
        {
            return _DeviceName;
        }
    }
}

namespace uFdiDtm.DataContracts
{
    /// <summary>The value set a request works on: the offline parameters, the device's online values, or an edit context made from one of them.</summary>
    [DataContract(Namespace = "http://fdi.org/2010/stand-in/ufdidtm")]
    public class EditContextReference
    {
        public static readonly EditContextReference OfflineParameters = new EditContextReference("OfflineParameters", false);

        public static readonly EditContextReference OnlineParameters = new EditContextReference("OnlineParameters", true);

        internal EditContextReference(string id, bool online)
        {
            Id = id;
            Online = online;
        }

        [DataMember]
        internal string Id { get; private set; }

        [DataMember]
        internal bool Online { get; private set; }

        public override string ToString()
        {
            return Id;
        }
    }

    public enum OperationMode
    {
        Offline,
        Online,
    }

    public enum CommunicationStatus
    {
        Offline,
        Online,
    }

    public class OnlineCompareResult
    {
        public FdtCommunicationError CommunicationError { get; set; }

        public CompareResult CompareResult { get; set; }
    }

    public class FdtCommunicationError
    {
        public CommunicationErrorsEnum CommunicationErrorAttr { get; set; }

        public string Tag { get; set; }
    }

    public enum CommunicationErrorsEnum
    {
        Unexpected,
    }

    public class CompareResult
    {
        public CompareStatusFlag StatusFlag { get; set; }

        public StatusInformation StatusInformation { get; set; }
    }

    /// <summary>A compare result is unequal until it is found equal.</summary>
    public enum CompareStatusFlag
    {
        NotEqual,
        Ok,
    }

    public class StatusInformation
    {
        public List<uDTM.DataTypes.EnumeratorEntry> EnumeratorEntries { get; set; }
    }

    public class DeviceStatusConfiguration
    {
        public DtmDeviceStatus DtmDeviceStatus { get; set; }
    }

    public class DtmDeviceStatus
    {
        public uDTM.DataTypes.StatusFlag StatusFlag { get; set; }

        public FDIEnums.BooleanType Valid { get; set; }

        public string Description { get; set; }

        public string Details { get; set; }

        public DtmDeviceStatus GetDtmDeviceStatus(uDTM.DataTypes.StatusFlag statusFlag, FDIEnums.BooleanType valid, string description, string details)
        {
            return new DtmDeviceStatus { StatusFlag = statusFlag, Valid = valid, Description = description, Details = details };
        }
    }

    public enum FdiResponseTypes
    {
        Success,
        Transfer,
        UIPPackage,
    }

    /// <summary>The frame's answer to a request the UI sent under <see cref="InvokeId"/>.</summary>
    public class FdiResponse
    {
        public string InvokeId { get; set; }

        public FdiResponseTypes ResponseType { get; set; }

        public object ResponseData { get; set; }

        public bool IsErrorResponse { get; set; }

        public Exception ToException()
        {
            return new FdiException(ResponseData?.ToString() ?? string.Format("The request {0} failed.", InvokeId));
        }
    }

    /// <summary>A subscription made by the FDI service.</summary>
    [DataContract(Namespace = "http://fdi.org/2010/stand-in/ufdidtm")]
    public class SubscriptionData
    {
        [DataMember]
        public SubscriptionId SubscriptionId { get; set; }
    }

    [DataContract(Namespace = "http://fdi.org/2010/stand-in/ufdidtm")]
    public class CommitResult
    {
    }

    [DataContract(Namespace = "http://fdi.org/2010/stand-in/ufdidtm")]
    public class UipDownloadResult
    {
    }

    public enum UipStyle
    {
    }
}

namespace uFdiDtm.DataContracts.ActionManagement
{
    [DataContract(Namespace = "http://fdi.org/2010/stand-in/ufdidtm")]
    public class ActionResponseInfo
    {
    }
}

namespace uFdiDtm.DataContracts.FDIEnums
{
    public enum BooleanType
    {
        False,
        True,
    }
}

namespace uFdiDtm.DataContracts.UpDownload
{
    public enum DialogRequestType
    {
        Progress,
        Information,
        Info,
        Question,
        Warning,
        Error,
        HasError,
        NonRecoverableError,
        DeviceCommunicationQuestion,
        AbortQuestion,
        AbortOperation,
        Abort,
    }

    public enum DialogResponse
    {
        Ok,
        Retry,
        AllowAll,
        Cancel,
        Abort,
    }

    /// <summary>What the FDI server asks the DTM while it uploads or downloads.</summary>
    public class DialogRequest
    {
        public DialogRequestType DialogType { get; set; }

        public uint ProgressInPercent { get; set; }

        public string Message { get; set; }

        public string Details { get; set; }

        public bool IsLogMessage { get; set; }
    }

    public delegate void HandleUpDownloadDialogRequest(Guid transactionId, DialogRequest dialogRequest);

    public class DmsUploadResult
    {
        public StatusCode ResultCode { get; set; }
    }
}

namespace uFdiDtm.DeviceBO.DataContracts
{
    public class DmsDownloadResult
    {
        public StatusCode ResultCode { get; set; }
    }
}

// JobPrintParameters, the only file that imports this namespace, names ResultCode alone.
namespace uFdiDtm.DeviceBO.Common
{
    /// <summary>Classes of status codes: a status code equals ResultCode.BAD when it is a bad one.</summary>
    public sealed class ResultCode
    {
        public static readonly ResultCode BAD = new ResultCode(code => code.ToString().StartsWith("Bad", StringComparison.Ordinal) || code == StatusCode.FDI_ERROR_COMMUNICATION);

        private readonly Func<StatusCode, bool> _Contains;

        private ResultCode(Func<StatusCode, bool> contains)
        {
            _Contains = contains;
        }

        public static bool operator ==(StatusCode statusCode, ResultCode resultCode)
        {
            return resultCode != null && resultCode._Contains(statusCode);
        }

        public static bool operator !=(StatusCode statusCode, ResultCode resultCode)
        {
            return !(statusCode == resultCode);
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}

namespace uFdiDtm.Common.Utility
{
    /// <summary>Data-contract serialisation to and from XML text.</summary>
    public static class DataContractSerializer<T>
    {
        public static string Serialize(T value, List<Type> knownTypes)
        {
            var builder = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(builder))
            {
                Create(knownTypes).WriteObject(writer, value);
            }

            return builder.ToString();
        }

        public static T Deserialize(string xml, List<Type> knownTypes)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                return (T)Create(knownTypes).ReadObject(reader);
            }
        }

        private static System.Runtime.Serialization.DataContractSerializer Create(List<Type> knownTypes)
        {
            return new System.Runtime.Serialization.DataContractSerializer(typeof(T), knownTypes ?? Enumerable.Empty<Type>());
        }
    }
}
