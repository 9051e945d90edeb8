using System;
using System.Xml;

namespace Target_Admin
{
    public partial class TADialog
    {
        /// <summary>
        /// Reads the hardware lists in devicesdir and the saved configurations in confdir.
        /// </summary>
        private static class XmlLib
        {
            /// <summary>
            /// The field of every item of a hardware list, in the list's order.
            /// </summary>
            public static string[] listitems(string file, string field)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(devicesdir + @"\" + file);
                XmlNodeList items = doc.DocumentElement.SelectNodes("item");
                string[] values = new string[items.Count];
                for (int i = 0; i < items.Count; i++)
                {
                    values[i] = items[i][field].InnerText;
                }
                return values;
            }

            /// <summary>
            /// The text of an element of a section of a saved configuration, as save_config
            /// writes it.
            /// </summary>
            public static string readelement(string file, string section, string element)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(confdir + @"\" + file);
                return doc.DocumentElement[section][element].InnerText;
            }
        }
    }
}
