// Stands in for the vendor's licence server, which HarvesterCore.activation.CoreAuthorize asks
// whether the program may run. That server cannot be reached here, so this stand-in refuses every
// request: no product, machine, key or date gets a licence from it.
using System;

namespace LicenceServer
{
    public static class LicenceClient
    {
        /// <summary>
        /// Asks for a licence for product on machine. Always false: the request is refused.
        /// </summary>
        public static Boolean Authorize(String product, String machine)
        {
            return false;
        }
    }
}
