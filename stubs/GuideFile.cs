// Part of the stand-ins for TVRageLib and TVDBLib: reads Guide.xml, the sample guide that both
// search in place of their online guides, which can't be reached here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace GuideStandIns
{
    internal static class GuideFile
    {
        public static IEnumerable<XElement> Shows()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Guide.xml");
            return XDocument.Load(path).Root.Elements("Show");
        }

        /// <summary>
        /// The shows whose name contains the text, ignoring case and surrounding spaces as an online
        /// search does, in the order of the file.
        /// </summary>
        public static IEnumerable<XElement> Find(string name)
        {
            return Shows().Where(s => ((string)s.Attribute("name")).IndexOf(name.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
