#pragma warning disable 1587

using HarvesterBrowser;
using Caliburn.Micro;

namespace Harvester.core
{
	/// <summary>
	/// la lista delle connessioni attive
	/// </summary>
	public class ConnectionsList : BindableCollection<ConnectionModel> {
        private int startId ;
        private int maxId;

		/// <summary>
		/// handler interno per la variazione dello stato di un browser registrato
		/// </summary>
		/// <param name="sender">il browser associato</param>
		/// <param name="state">il nuovo stato</param>
		internal void UrlStateChanged(object sender, object state)
		{
            Browser browser = (Browser)sender;
            // One lock for the list: browsers on different threads share maxId and the rows.
            lock (this) {
                ConnectionModel connection;
                // Id -1 marks a browser not yet seen since the last reset: it takes the next id,
                // and its row Id - startId is replaced if it exists, otherwise appended.
                if (browser.Id == -1) {
                    browser.Id = maxId++;
                    connection = new ConnectionModel(browser);
                    int index = browser.Id - startId;
                    if (index < Count)
                        this[index] = connection;
                    else this.Add(connection);
                } else {
                    // Ids below startId come from before the last ResetIds and are ignored.
                    if (browser.Id < startId) return;
                    else connection = this[browser.Id - startId];
                }
                connection.UpdateProperties((BrowserState)state);
            }
		}

        /// <summary>
        /// New ids then map to row 0 onward, so rows are overwritten in order instead of the list
        /// growing.
        /// </summary>
        internal void ResetIds() {
            startId = maxId;
        }
    }
}
