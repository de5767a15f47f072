using System.Xml.Serialization;

namespace CALVELIX.Bo.DTMBO.Jobs
{
    /// <summary>
    /// A report definition file: the prints the DTM offers, each a list of groups of the parameters it prints.
    /// </summary>
    [XmlRoot("Report")]
    public class Report
    {
        /// <summary>
        /// Each Print element in the file becomes one entry of this array.
        /// </summary>
        [XmlElement("Print")]
        public Print[] Print { get; set; }
    }

    /// <summary>
    /// One print, chosen by the function call id it answers.
    /// </summary>
    public class Print
    {
        /// <summary>
        /// This is read as an XML attribute, so a value that does not parse as an int makes
        /// deserialising fail.
        /// </summary>
        [XmlAttribute]
        public int ID { get; set; }

        [XmlAttribute]
        public string Label { get; set; }

        [XmlElement("PrintGroup")]
        public PrintGroup[] PrintGroup { get; set; }
    }

    /// <summary>
    /// A labelled group of printed items within one print.
    /// </summary>
    public class PrintGroup
    {
        [XmlAttribute]
        public string Label { get; set; }

        [XmlElement("PrintItem")]
        public PrintItem[] PrintItem { get; set; }
    }

    /// <summary>
    /// A parameter printed, by its node path.
    /// </summary>
    public class PrintItem
    {
        [XmlAttribute]
        public string Name { get; set; }
    }
}
