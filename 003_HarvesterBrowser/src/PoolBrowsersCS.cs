/*
 * Pool of CsQuery browsers; each new one gets the pool's state handler and is announced as
 * Created.
 */
namespace HarvesterBrowser
{
    public class PoolBrowsersCS : PoolBrowsersBase<BrowserCS>
    {
        public PoolBrowsersCS()
        {
            _browsers = new PoolObjects<BrowserCS>(Generator);
        }

        private BrowserCS Generator()
        {
            BrowserCS br = new BrowserCS { ConnectionStateChanged = ConnectionStateChanged };

            if (ConnectionStateChanged != null)
                ConnectionStateChanged(br,BrowserState.Created);

            return br;
        }
    }
}
