/*
 * Holds proxy settings in one process-wide slot and formats them as an HTTP address.
 */
using System.Xml.Serialization;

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
                    return string.Empty;

                var strAdd = string.Format("http://{0}", UrlAddress);
                return string.Format("{0}:{1}", strAdd, UrlPort);
            }
        }

        /// <summary>
        /// Null until a caller assigns it.
        /// </summary>
        public static ProxyModel Instance
        {
            get { return _instance; }
            set { _instance = value; }
        }
    }


}
