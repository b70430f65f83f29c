using System.Collections.Generic;
using System.Linq;

namespace VZUtils
{
    /// <summary>
    /// A proxy server from a proxy settings file: XML (XmlUtil) holding a list of ProxySetting,
    /// at most one of each type (HTTP, SOCKS).
    /// </summary>
    public class ProxySetting
    {
        public bool IsSocks { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }

        /// <summary>
        /// An address and a port in 1..65535.
        /// </summary>
        public bool IsValid => !string.IsNullOrEmpty(Address) && Port > 0 && Port <= 65535;

        /// <summary>
        /// The file's SOCKS (socks true) or HTTP proxy; null when the file is missing, unreadable
        /// or has none of that type.
        /// </summary>
        public static ProxySetting GetProxyByType(string path, bool socks)
        {
            var list = XmlUtil.LoadXml(path, typeof(List<ProxySetting>)) as List<ProxySetting>;
            return list?.FirstOrDefault(p => p.IsSocks == socks);
        }
    }
}
