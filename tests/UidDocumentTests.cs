/*
 * Deserializes UID layout XML against the client schema embedded in the engine assembly and checks
 * the object tree it produces. Documents that fail the schema, or are not well formed, come back
 * as null and leave an error message in the trace. RecordingTrace gathers those error messages so
 * each check can assert on them.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DataModel;
using uFDI.Infrastructure.Frame;
using Xunit;

namespace Tests
{
    public class UidDocumentTests
    {
        /// <summary>
        /// A page menu whose item list holds a parameter and a nested menu, all in the client
        /// namespace the schema expects.
        /// </summary>
        private const string MenuDocument =
            "<UidLayoutInformation xmlns='http://fdi.org/2010/client'>" +
            "<Menu Style='Page' NodePath='/device_root_menu'>" +
            "<Label>Root</Label>" +
            "<ItemList>" +
            "<Parameter NodePath='/param/temperature'><Label>Temperature</Label><Unit>degC</Unit></Parameter>" +
            "<Menu NodePath='/menu/diagnosis'><Label>Diagnosis</Label></Menu>" +
            "</ItemList>" +
            "</Menu>" +
            "</UidLayoutInformation>";

        [Fact]
        public void MenuDocumentReadsIntoItsTree()
        {
            var trace = new RecordingTrace();
            UidLayoutInformation document = UidXmlSerializer.Deserialize(EngineSchema(), MenuDocument, true, trace);

            var menu = Assert.IsType<MenuT>(document.Item);
            Assert.Equal(MenuStyleT.Page, menu.Style);
            Assert.Equal("/device_root_menu", menu.NodePath);
            Assert.Equal(2, menu.ItemList.Length);
            var parameter = Assert.IsType<ParameterT>(menu.ItemList[0]);
            Assert.Equal("/param/temperature", parameter.NodePath);
            Assert.Equal("Temperature", parameter.Label);
            Assert.Equal("degC", parameter.Unit);
            // A Menu element nested inside an ItemList is read as a MenuReferenceT, not as a full
            // MenuT.
            var reference = Assert.IsType<MenuReferenceT>(menu.ItemList[1]);
            Assert.Equal("Diagnosis", reference.Label);
            // A document that matches the schema raises no Error events.
            Assert.Empty(trace.Errors);
        }

        [Fact]
        public void DocumentOutsideTheSchemaIsTracedAndIgnored()
        {
            var trace = new RecordingTrace();

            // The first document has a root element the schema does not define, and the second is
            // truncated XML. Both return null and share one trace.
            Assert.Null(UidXmlSerializer.Deserialize(EngineSchema(), "<Layout xmlns='http://fdi.org/2010/client'/>", true, trace));
            Assert.Null(UidXmlSerializer.Deserialize(EngineSchema(), "<UidLayoutInformation", true, trace));
            Assert.Contains(trace.Errors, error => error.StartsWith("Invalid UID document received."));
        }

        // The schema set DeviceInstanceUiManager loads from the engine's resources.
        private static XmlSchemaSet EngineSchema()
        {
            var schemaSet = new XmlSchemaSet();
            // The schema is read from the assembly's manifest resource, and the empty handler
            // discards warnings raised while reading it.
            using (var stream = typeof(UidXmlSerializer).Assembly.GetManifestResourceStream("Fdi.Ui.DataModel.Client_UID_schema.xsd"))
            {
                schemaSet.Add(XmlSchema.Read(stream, (sender, args) => { }));
            }

            return schemaSet;
        }

        /// <summary>
        /// Keeps the message of each Error event and drops all other events, including everything
        /// passed to TraceData.
        /// </summary>
        private sealed class RecordingTrace : ITrace
        {
            public List<string> Errors { get; } = new List<string>();

            public void TraceEvent(TraceEventTypes eventType, string classification, string message)
            {
                if (eventType == TraceEventTypes.Error)
                {
                    Errors.Add(message);
                }
            }

            public void TraceData(TraceEventTypes eventType, string classification, string message, params object[] data)
            {
            }
        }
    }
}
