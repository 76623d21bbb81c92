/*
 * Formatter delegate for tree labels, and the style it fills: image index, font, color.
 */
using System.Drawing;
using System.Xml;

namespace GarreLix.Resources.Schema
{
    public delegate string nodemarker(XmlNode node, out NodeStyle style);

    public class NodeStyle
    {
        public int img;
        public Font font;
        public Color color = Color.Black;
    }
}
