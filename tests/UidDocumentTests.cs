using System.IO;
using System.Xml.Serialization;
using Fdi.Ui.DataModel;
using Xunit;

namespace Tests
{
    public class UidDocumentTests
    {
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
            var serializer = new XmlSerializer(typeof(UidLayoutInformation));
            var document = (UidLayoutInformation)serializer.Deserialize(new StringReader(MenuDocument));

            var menu = Assert.IsType<MenuT>(document.Item);
            Assert.Equal(MenuStyleT.Page, menu.Style);
            Assert.Equal("/device_root_menu", menu.NodePath);
            Assert.Equal(2, menu.ItemList.Length);
            var parameter = Assert.IsType<ParameterT>(menu.ItemList[0]);
            Assert.Equal("/param/temperature", parameter.NodePath);
            Assert.Equal("Temperature", parameter.Label);
            Assert.Equal("degC", parameter.Unit);
            var reference = Assert.IsType<MenuReferenceT>(menu.ItemList[1]);
            Assert.Equal("Diagnosis", reference.Label);
        }
    }
}
