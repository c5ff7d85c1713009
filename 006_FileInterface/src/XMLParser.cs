/*
 * Declares an internal class that holds an XML reader, an XML writer, and file path and name
 * strings.
 */
using System.Xml;
using FileInterface;
using FileInterface.Loader;

namespace FileInterface
{
    internal class XMLParser
    {
        private XmlReader xmlReader;
        private XmlWriter xmlWriter;

        private string sFilePath;
        private string sFileName;
        
        /// <summary>
        /// The constructor sets no fields, so the reader, writer, path and name all start as null.
        /// </summary>
        public XMLParser()
        {
        }
    }
}
