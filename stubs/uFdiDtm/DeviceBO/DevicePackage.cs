// Stand-in for the maker's uFdiDtm framework (the FDI server's device instance behind IFdiService), which can't be had: see README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using uFDI.Infrastructure.Datatypes;
using uFdiDtm.Common;
using uFdiDtm.DataContracts.Catalog;
using uFdiDtm.DataContracts.PackageInstanceManagement;

namespace uFdiDtm.DeviceBO
{
    /// <summary>A device parameter: its description and its offline and online (device) values.</summary>
    internal sealed class DeviceParameter
    {
        public DeviceParameter(Type type)
        {
            Type = type;
        }

        public Type Type { get; }

        public string Label { get; set; }

        public string Description { get; set; }

        public EUInfo Unit { get; set; }

        public RangeValue<double> Range { get; set; }

        public List<EnumEntry> Enumeration { get; } = new List<EnumEntry>();

        public bool ReadOnly { get; set; }

        public DataValue Offline { get; set; }

        public DataValue Online { get; set; }

        /// <summary>A new value of the parameter's type; throws when the raw value does not convert.</summary>
        public DataValue ToValue(object raw)
        {
            if (raw == null)
            {
                throw new InvalidCastException("No value.");
            }

            object value = Convert.ChangeType(raw, Type, CultureInfo.InvariantCulture);
            switch (value)
            {
                case string text:
                    return new StringValue(text);
                case float single:
                    return new FloatValue(single);
                case double number:
                    return new DoubleValue(number);
                case int integer:
                    return new IntValue(integer);
                case uint unsigned:
                    return new UIntValue(unsigned);
                case byte octet:
                    return new ByteValue(octet);
                case DateTime time:
                    return new DateTimeValue(time);
                default:
                    throw new NotSupportedException(string.Format("Parameters of type {0} are not supported.", Type));
            }
        }

        public bool Accepts(DataValue value)
        {
            if (Range != null)
            {
                double number = Convert.ToDouble(value.Value, CultureInfo.InvariantCulture);
                if (number < Range.Min || number > Range.Max)
                {
                    return false;
                }
            }

            if (Enumeration.Count > 0)
            {
                decimal index = Convert.ToDecimal(value.Value, CultureInfo.InvariantCulture);
                return Enumeration.Any(entry => entry.Index == index);
            }

            return true;
        }
    }

    /// <summary>A device package read from its XML file: the package info, the UID menus, the parameters and the actions.</summary>
    internal sealed class DevicePackage
    {
        /// <summary>The name of the package file in a package folder.</summary>
        public const string FileName = "Package.xml";

        public PackageInfo PackageInfo { get; private set; }

        public Dictionary<string, string> Menus { get; } = new Dictionary<string, string>();

        public Dictionary<string, DeviceParameter> Parameters { get; } = new Dictionary<string, DeviceParameter>();

        /// <summary>Action node path to the node path of the parameter the action reports.</summary>
        public Dictionary<string, string> Actions { get; } = new Dictionary<string, string>();

        public static DevicePackage Load(string path)
        {
            var document = new XmlDocument();
            document.Load(path);
            XmlElement root = document.DocumentElement;
            var package = new DevicePackage();

            List<EntryPoint> entryPoints = Children(root, "EntryPoint").Select(element => new EntryPoint(element.GetAttribute("NodePath"))).ToList();
            string license = root.GetAttribute("LicenseType");
            var licenseType = Enum.IsDefined(typeof(LicenseType), license)
                ? (LicenseType)Enum.Parse(typeof(LicenseType), license)
                : throw new ArgumentException(string.Format("The package's licence type '{0}' is not a licence type.", license));
            package.PackageInfo = new PackageInfo(
                new PackageInstanceInfo(root.GetAttribute("InstanceId"), entryPoints, licenseType),
                new CatalogItem(root.GetAttribute("PackageId"), root.GetAttribute("DeviceName"), root.GetAttribute("Manufacturer"), root.GetAttribute("Version")));

            foreach (XmlElement menu in Children(root, "Menu"))
            {
                package.Menus.Add(menu.GetAttribute("NodePath"), ((XmlElement)menu.SelectSingleNode("*")).OuterXml);
            }

            foreach (XmlElement element in Children(root, "Parameter"))
            {
                package.Parameters.Add(element.GetAttribute("NodePath"), ReadParameter(element));
            }

            foreach (XmlElement action in Children(root, "Action"))
            {
                package.Actions.Add(action.GetAttribute("NodePath"), action.GetAttribute("Result"));
            }

            return package;
        }

        private static DeviceParameter ReadParameter(XmlElement element)
        {
            var parameter = new DeviceParameter(Type.GetType("System." + element.GetAttribute("Type"), true))
            {
                Label = element.GetAttribute("Label"),
                Description = element.GetAttribute("Description"),
                ReadOnly = element.GetAttribute("ReadOnly") == "true",
            };

            if (element.HasAttribute("Unit"))
            {
                parameter.Unit = new EUInfo
                {
                    UnitId = int.Parse(element.GetAttribute("UnitId"), CultureInfo.InvariantCulture),
                    DisplayName = new LocalizedText { Text = element.GetAttribute("Unit") },
                };
            }

            if (element.HasAttribute("Min"))
            {
                parameter.Range = new RangeValue<double>
                {
                    Min = double.Parse(element.GetAttribute("Min"), CultureInfo.InvariantCulture),
                    Max = double.Parse(element.GetAttribute("Max"), CultureInfo.InvariantCulture),
                };
            }

            foreach (XmlElement entry in Children(element, "Enum"))
            {
                parameter.Enumeration.Add(new EnumEntry
                {
                    Index = ulong.Parse(entry.GetAttribute("Index"), CultureInfo.InvariantCulture),
                    Label = new LocalizedText { Text = entry.GetAttribute("Label") },
                });
            }

            parameter.Offline = parameter.ToValue(element.GetAttribute("Offline"));
            parameter.Online = parameter.ToValue(element.GetAttribute("Online"));
            return parameter;
        }

        private static IEnumerable<XmlElement> Children(XmlElement parent, string name)
        {
            return parent.ChildNodes.OfType<XmlElement>().Where(child => child.Name == name);
        }
    }
}
