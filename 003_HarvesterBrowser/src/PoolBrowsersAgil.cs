/*
 * Pool of HtmlAgilityPack browsers; the generator gives each new browser the pool's state handler
 * and announces it as Created.
 */
namespace HarvesterBrowser
{
    public class PoolBrowsersAgil : PoolBrowsersBase<BrowserAgil>
    {
        public PoolBrowsersAgil()
        {
            _browsers = new PoolObjects<BrowserAgil>(Generator);
        }

        private BrowserAgil Generator()
        {
            // The handler is copied at creation, so later changes to the pool's handler miss
            // existing browsers.
            BrowserAgil br = new BrowserAgil { ConnectionStateChanged = ConnectionStateChanged };

            if (ConnectionStateChanged != null)
                ConnectionStateChanged(br,BrowserState.Created);

            return br;
        }
    }
}
