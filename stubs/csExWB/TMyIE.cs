// Stands in for csExWB's process-wide IE settings (not served by a registry): the proxy that cEXWB
// fetches through, and the click-sound and browser-version switches, which the stand-in lacks.
using System;
using System.Collections.Generic;
using System.Net;

namespace csExWB
{
    public static class TMyIEControls
    {
        /// <summary>
        /// The stand-in makes no navigation sounds, so there is nothing to switch off.
        /// </summary>
        public static void DisableClickSounds()
        {
        }

        /// <summary>
        /// The stand-in has one rendering version only, so this always succeeds.
        /// </summary>
        public static Boolean SetBrowserVersion()
        {
            return true;
        }
    }

    /// <summary>
    /// Proxy of every cEXWB in the process, per scheme, e.g. "http=proxy:8080;https=proxy:8080".
    /// Until SetProxy or UnsetProxy is called, the system's proxy is used.
    /// </summary>
    public static class TMyIEProxy
    {
        private static volatile Dictionary<String, String> _proxies;

        public static void SetProxy(String proxy)
        {
            var p = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
            foreach (var part in proxy.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = part.Split('=');
                if (kv.Length == 2)
                    p[kv[0].Trim()] = kv[1].Trim();
            }
            _proxies = p;
        }

        /// <summary>
        /// Later fetches go direct.
        /// </summary>
        public static void UnsetProxy()
        {
            _proxies = new Dictionary<String, String>();
        }

        /// <summary>
        /// The proxy set for the scheme, or null for a direct connection; the system's proxy
        /// while none was set or unset.
        /// </summary>
        internal static IWebProxy GetProxy(String scheme)
        {
            Dictionary<String, String> proxies = _proxies;
            String address;
            if (proxies == null)
                return WebRequest.DefaultWebProxy;
            return proxies.TryGetValue(scheme, out address) ? new Proxy(new Uri("http://" + address)) : null;
        }

        /// <summary>
        /// Sends every address through the proxy, local ones too (WebProxy would bypass them).
        /// </summary>
        private class Proxy : IWebProxy
        {
            private readonly Uri _address;

            public Proxy(Uri address)
            {
                _address = address;
            }

            public ICredentials Credentials { get; set; }

            public Uri GetProxy(Uri destination)
            {
                return _address;
            }

            public Boolean IsBypassed(Uri host)
            {
                return false;
            }
        }
    }
}
