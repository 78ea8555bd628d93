// A plain stand-in for the Silverlight runtime, which can't be had here: only what the
// library calls, doing for real what it relies on. It draws nothing.

using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public static class XamlReader
    {
        public static object Load(string xaml)
        {
            XElement root = XElement.Parse(xaml);
            // Silverlight loads any XAML root; this stub takes a ControlTemplate only.
            if (root.Name.LocalName != "ControlTemplate")
            {
                throw new NotSupportedException("The stand-in loads a ControlTemplate only, not " + root.Name.LocalName + ".");
            }
            return new ControlTemplate(root.Elements().Single());
        }
    }
}
