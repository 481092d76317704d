/*
 * Saves and loads a whole List<T> as one XML document through XmlSerializer, so a file reads back
 * only with the same T that saved it.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace VeltaDex.Global
{
    /// <summary>
    /// Reads a list of T written by XmlFileSaver (an XmlSerializer list, root ArrayOfT).
    /// </summary>
    public static class XmlFileLoader
    {
        /// <summary>
        /// A missing file throws from the StreamReader constructor, and XML that does not match
        /// List&lt;T&gt; throws from Deserialize.
        /// </summary>
        public static List<T> LoadFile<T>(string fileName)
        {
            using (StreamReader reader = new StreamReader(fileName))
            {
                return (List<T>)new XmlSerializer(typeof(List<T>)).Deserialize(reader);
            }
        }
    }

    public static class XmlFileSaver
    {
        public static void SaveFile<T>(List<T> items, string fileName)
        {
            // StreamWriter(fileName) replaces any existing file and writes UTF-8.
            using (StreamWriter writer = new StreamWriter(fileName))
            {
                new XmlSerializer(typeof(List<T>)).Serialize(writer, items);
            }
        }
    }
}
