/*
 * Extension on a file path string that reads the file as text and parses it into a read-only XPath
 * document, returning a navigator at its root.
 */
namespace Braremex.Common
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.XPath;

    public static class XPathUtilities
    {
        public static XPathNavigator CreateNavigatorFromFilePath(this string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            // The whole file is read into memory before parsing begins.
            var document = new XPathDocument(XmlReader.Create(new StringReader(File.ReadAllText(filePath))));
            return document.CreateNavigator();
        }
    }
}
