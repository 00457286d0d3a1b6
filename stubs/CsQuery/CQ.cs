// Stands in for CsQuery (jQuery-style HTML parser; not served by a registry): only the members
// BrowserCS calls, with the parsing handed on to HtmlAgilityPack.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HtmlAgilityPack;

namespace CsQuery
{
    /// <summary>
    /// Options of CQ.Render.
    /// </summary>
    [Flags]
    public enum DomRenderingOptions
    {
        RemoveComments = 1
    }

    /// <summary>
    /// A node of the document, as enumerating a CQ gives it.
    /// </summary>
    public interface IDomObject
    {
        /// <summary>
        /// The attribute's value, or null when the node has no such attribute.
        /// </summary>
        String GetAttribute(String name);
    }

    /// <summary>
    /// A selection of nodes of one parsed document.
    /// </summary>
    public class CQ : IEnumerable<IDomObject>
    {
        private readonly HtmlDocument _doc;
        private readonly List<HtmlNode> _nodes;

        private CQ(HtmlDocument doc, IEnumerable<HtmlNode> nodes)
        {
            _doc = doc;
            _nodes = nodes.ToList();
        }

        /// <summary>
        /// Parses the HTML; the result selects the document itself.
        /// </summary>
        public static CQ CreateDocument(String html)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html ?? "");
            return new CQ(doc, new[] { doc.DocumentNode });
        }

        /// <summary>
        /// The descendants of the selection with the given tag name (the only selector BrowserCS
        /// uses), in document order.
        /// </summary>
        public CQ Find(String selector)
        {
            return new CQ(_doc, _nodes.SelectMany(n => n.Descendants(selector)).Distinct());
        }

        /// <summary>
        /// Takes the selected nodes out of the document.
        /// </summary>
        public CQ Remove()
        {
            foreach (var node in _nodes)
                node.Remove();
            return this;
        }

        /// <summary>
        /// The selection's HTML; with RemoveComments comments are left out of the output (the
        /// document keeps them).
        /// </summary>
        public String Render(DomRenderingOptions options)
        {
            var sb = new StringBuilder();
            foreach (var node in _nodes)
            {
                if ((options & DomRenderingOptions.RemoveComments) == 0)
                    sb.Append(node.OuterHtml);
                else
                {
                    var copy = node.CloneNode(true);
                    foreach (var c in copy.DescendantsAndSelf().OfType<HtmlCommentNode>().ToArray())
                        c.Remove();
                    sb.Append(copy.NodeType == HtmlNodeType.Comment ? "" : copy.OuterHtml);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The decoded text of the selection's text nodes, comments left out.
        /// </summary>
        public String Text()
        {
            var sb = new StringBuilder();
            foreach (var node in _nodes)
                foreach (var t in node.DescendantsAndSelf().OfType<HtmlTextNode>())
                    sb.Append(HtmlEntity.DeEntitize(t.Text));
            return sb.ToString();
        }

        public IEnumerator<IDomObject> GetEnumerator()
        {
            return _nodes.Select(n => (IDomObject)new DomObject(n)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private class DomObject : IDomObject
        {
            private readonly HtmlNode _node;

            public DomObject(HtmlNode node)
            {
                _node = node;
            }

            public String GetAttribute(String name)
            {
                return _node.GetAttributeValue(name, null);
            }
        }
    }
}
