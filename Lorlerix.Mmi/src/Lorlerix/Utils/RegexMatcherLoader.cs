/*
 * Fills a RegexMatcher from XML whose root element holds entry elements, each with optional regex
 * and data children. The file and stream overloads parse the input into an XmlDocument and pass it
 * to the element walker, which adds one case-insensitive pattern per entry.
 */
using System;
using System.IO;
using System.Xml;

namespace Lorlerix.Utils
{
    public class RegexMatcherLoader
    {
        private RegexMatcher matcher;

        public RegexMatcherLoader(RegexMatcher regexMatcher)
        {
            if (regexMatcher == null)
            {
                throw new ArgumentNullException("regexMatcher");
            }
            this.matcher = regexMatcher;
        }

        public void Load(string inputFile)
        {
            Load(File.OpenRead(inputFile));
        }

        public void Load(Stream inputStream)
        {
            var doc = new XmlDocument();
            // A null resolver stops external DTDs and entities from being fetched while parsing.
            doc.XmlResolver = null;
            doc.Load(inputStream);
            // The given stream is closed after parsing, so callers cannot reuse it.
            inputStream.Close();
            Load(doc);
        }

        public void Load(XmlDocument xmlDoc)
        {
            var node = xmlDoc.DocumentElement;
            foreach (XmlNode entryNode in node.ChildNodes)
            {
                // Only child elements named "entry" are read; comments, text and other elements
                // are skipped.
                if (entryNode.NodeType == XmlNodeType.Element && entryNode.Name == "entry")
                {
                    // A missing regex defaults to ".*", which matches any term, and missing data
                    // defaults to an empty string; if a child is repeated, the last one wins.
                    var regex = ".*";
                    var data = "";
                    foreach (XmlNode innerNode in entryNode.ChildNodes)
                    {
                        if (innerNode.Name == "regex")
                        {
                            regex = innerNode.InnerText.Trim();
                        }
                        else if (innerNode.Name == "data")
                        {
                            data = innerNode.InnerText.Trim();
                        }
                    }
                    matcher.Add(regex, data);
                }
            }
            node = null;
        }
    }
}
