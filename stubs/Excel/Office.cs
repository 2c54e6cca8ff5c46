// Stand-in for Office's interop types (Microsoft.Office.Core) that Excel's use: works on .xlsx
// files through EPPlus 4.5, here on a chart series' outline, its c:spPr/a:ln element.
using System;
using System.Xml;

namespace Microsoft.Office.Core
{
    public class LineFormat
    {
        private readonly XmlElement line;

        internal LineFormat(XmlElement line)
        {
            this.line = line;
        }

        public ColorFormat ForeColor
        {
            get { return new ColorFormat(line); }
        }

        /// <summary>The line's width in points.</summary>
        public float Weight
        {
            set { line.SetAttribute("w", ((int)Math.Round(value * 12700)).ToString()); }
        }
    }

    public class ColorFormat
    {
        private readonly XmlElement line;

        internal ColorFormat(XmlElement line)
        {
            this.line = line;
        }

        /// <summary>Fills the line with the theme's colour: a:solidFill/a:schemeClr, first in a:ln.</summary>
        public MsoThemeColorIndex ObjectThemeColor
        {
            set
            {
                String a = line.NamespaceURI;
                foreach (XmlNode fill in line.SelectNodes("*[contains(local-name(), 'Fill')]"))
                {
                    line.RemoveChild(fill);
                }
                XmlElement solidFill = line.OwnerDocument.CreateElement("a", "solidFill", a);
                XmlElement schemeColor = line.OwnerDocument.CreateElement("a", "schemeClr", a);
                schemeColor.SetAttribute("val", schemeColors[(int)value]);
                solidFill.AppendChild(schemeColor);
                line.PrependChild(solidFill);
            }
        }

        /// <summary>The scheme colour that each MsoThemeColorIndex names, in its order.</summary>
        private static readonly String[] schemeColors = { "bg1" };
    }

    public enum MsoThemeColorIndex
    {
        msoThemeColorBackground1
    }

    public enum MsoChartElementType
    {
        msoElementPrimaryCategoryGridLinesMajor
    }
}
