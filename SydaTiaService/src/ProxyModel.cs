/*
 * Holds proxy settings behind a settable static instance, and Address composes the proxy URL from
 * host and port.
 */
namespace SydaTia.Service
{
    public class ProxyModel
    {
        private static ProxyModel _instance;
        public string UrlAddress { get; set; }
        public string UrlPort { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool UseProxy { get; set; }

        public string Address
        {
            get
            {
                if (string.IsNullOrEmpty(UrlAddress))
                {
                    return string.Empty;
                }
                // The http scheme is always used, then a colon and the port, so an empty port
                // leaves a trailing colon; UseProxy is not consulted.
                string url = string.Format("http://{0}", UrlAddress);
                return string.Format("{0}:{1}", url, UrlPort);
            }
        }

        /// <summary>
        /// Null until some caller assigns it; nothing here creates one.
        /// </summary>
        public static ProxyModel Instance
        {
            get
            {
                return _instance;
            }
            set
            {
                _instance = value;
            }
        }
    }
}
