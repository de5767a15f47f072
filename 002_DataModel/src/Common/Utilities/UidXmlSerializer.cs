/*
 * Converts UID layout XML to and from UidLayoutInformation objects with XmlSerializer. Deserialize
 * can first run a separate schema-validation pass over the same string; a schema error there is
 * only traced, and parsing continues. Any exception while deserializing, including malformed XML
 * found during the validation pass, is traced and turned into a null result. Serialize has no such
 * handling, and its errors reach the caller.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DataModel;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.Common.Utilities
{
    internal static class UidXmlSerializer
    {
        internal static UidLayoutInformation Deserialize(XmlSchemaSet uidSchemaSet, string xmlData, bool validateUidInput, ITrace trace)
        {
            try
            {
                // Deserialize the XML        
                XmlSerializer serializer = new XmlSerializer(typeof(UidLayoutInformation));

                if (validateUidInput)
                    ValidateXmlDataAndTraceErrors(uidSchemaSet, xmlData, trace);


                // A fresh reader is needed because the validation pass used up its own reader over
                // the same text, so the string is parsed twice when validation is on.
                using (StringReader stringReader = new StringReader(xmlData))
                {
                    using (XmlReader xmlReader = XmlReader.Create(stringReader))
                    {
                        return (UidLayoutInformation)serializer.Deserialize(xmlReader);
                    }
                }
            }
            catch (Exception ex)
            {
                string errmessage = "Invalid UID document received." + System.Environment.NewLine + ex.Message;
                string debugtext = "The following UID document was ignored." + System.Environment.NewLine + xmlData;

                // The error and the whole rejected document go to Trace and, when one is given, to
                // the ITrace sink; callers must handle the null return.
                Trace.WriteLine(errmessage);
                Trace.WriteLine(debugtext);

                if (trace != null)
                {
                    trace.TraceEvent(TraceEventTypes.Error, string.Empty, errmessage);
                    trace.TraceEvent(TraceEventTypes.Error, string.Empty, debugtext);
                }

                return null;
            }
        }

        private static void ValidateXmlDataAndTraceErrors(XmlSchemaSet uidSchemaSet, string xmlData, ITrace trace)
        {
            using (StringReader stringReader = new StringReader(xmlData))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // With schema validation and no ValidationEventHandler, the reader throws at the
                // first schema error, so only that error is reported.
                settings.Schemas = uidSchemaSet;
                settings.ValidationType = ValidationType.Schema;

                using (XmlReader xmlReader = XmlReader.Create(stringReader, settings))
                {
                    try
                    {
                        while (xmlReader.Read())
                        {
                            // This should cause the whole XML data to be read until the end
                        }
                    }
                    catch (XmlSchemaValidationException ex)
                    {
                        string errmessage = "Error validating UID document, trying to use nevertheless: " + ex.Message;
                        Trace.WriteLine(errmessage);

                        if (trace != null)
                        {
                            trace.TraceEvent(TraceEventTypes.Error, string.Empty, errmessage);
                        }

                        return;
                    }
                }
            }
        }

        internal static string Serialize(UidLayoutInformation rootElement)
        {
            // The returned text comes from a StringWriter, so its XML declaration names UTF-16;
            // the invariant culture keeps the writer's formatting independent of the current
            // culture.
            using (StringWriter stringWriter = new StringWriter(CultureInfo.InvariantCulture))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(UidLayoutInformation));
                serializer.Serialize(stringWriter, rootElement);

                return stringWriter.ToString();
            }
        }
    }
}
