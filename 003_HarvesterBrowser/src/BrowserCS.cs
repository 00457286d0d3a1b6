/*
 * Parses a page with CsQuery: script and style elements are removed, markup is rendered without
 * comments into _html, and anchor hrefs and document text fill _links and _txt. An empty render
 * leaves _links and _txt untouched.
 */
using CsQuery;

namespace HarvesterBrowser
{
    public class BrowserCS : BrowserBase
    {
        protected override void CreateBrowser()
        {
        }

        protected override void ParseDocument()
        {
            CQ dom = CQ.CreateDocument(_httpSource);

            dom.Find("script").Remove();
            dom.Find("style").Remove();

            _html = dom.Render(DomRenderingOptions.RemoveComments);

            if (string.IsNullOrEmpty(_html))
                return;


            foreach (var item in dom.Find("a"))
            {
                var link = item.GetAttribute("href");

                if (link != null)
                    _links.Add(link);
            }

            _txt = dom.Text();
        }
    }
}
