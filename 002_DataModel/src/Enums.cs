/*
 * Enumerates content kinds: variables, charts, graphs, grids, images, methods, plugins, static
 * text and layout breaks.
 */
using System.Xml.Serialization;
using Fdi.Ui.Common.Utilities;

namespace Fdi.Ui
{
    public enum ContentType
    {
        Variable,
        Chart,
        Graph,
        Grid,
        Image,
        Method,
        Plugin,
        StaticText,
        Rowbreak,
        Columnbreak
    }
}
