/*
 * Parses a downloaded page with HtmlAgilityPack. Script, style and comment nodes are removed and
 * the cleaned markup becomes _html. Every anchor href goes to _links, and the decoded text becomes
 * _txt. The HtmlDocument is made in CreateBrowser and reused for later pages.
 */
using HtmlAgilityPack;
using System.Linq;

namespace HarvesterBrowser
{
    public class BrowserAgil : BrowserBase
    {
        private HtmlDocument _doc;

        protected override void CreateBrowser()
        {
            base.CreateBrowser();

            _doc = new HtmlDocument();
        }

        protected override void ParseDocument()
        {
            _doc.LoadHtml(_httpSource);

            // ToArray copies the matches first, because removing nodes while enumerating
            // Descendants would change the sequence being walked.
            foreach (var item in _doc.DocumentNode.Descendants("script").ToArray())
                item.Remove();

            foreach (var item in _doc.DocumentNode.Descendants("style").ToArray())
                item.Remove();

            foreach (var item in _doc.DocumentNode.Descendants().OfType<HtmlCommentNode>().ToArray())
                item.Remove();

            _html = _doc.DocumentNode.OuterHtml;

            // SelectNodes returns null rather than an empty collection when nothing matches, hence
            // the check.
            var linkNodes = _doc.DocumentNode.SelectNodes("//a[@href]");
            if (linkNodes != null)
                foreach (var item in linkNodes)
                {
                    var link = item.GetAttributeValue("href",null);

                    if (link != null)
                        _links.Add(link);
                }


            // InnerText keeps entities such as &amp;, so they are decoded into plain characters.
            _txt = _doc.DocumentNode.InnerText;
            _txt = HtmlAgilityPack.HtmlEntity.DeEntitize(_txt);
        }
    }
}
