/*
 * Collects the text values of the nodes matched by an XPath expression into a list of strings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;

namespace Braremex.Domain.ExtentionMethods
{
    public static class XPathNavigatorExtentions
    {
        public static List<string> SelectToList(this XPathNavigator navigator, string xpath)
        {
            var result = new List<string>();
            var nodes = navigator.Select(xpath);
            if (nodes == null || nodes.Count == 0)
            {
                return result; // Empty
            }

            // Blank and whitespace-only values are dropped, so the list can be shorter than the
            // match count. No match gives an empty list, never null.
            result.AddRange(nodes.Cast<XPathNavigator>()
                .Select(item => item.Value)
                .Where(value => !string.IsNullOrWhiteSpace(value)));
            return result;
        }
    }
}
