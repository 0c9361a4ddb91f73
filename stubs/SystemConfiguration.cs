// Stand-in for the node's system configuration: mail server and proxy settings from the host's
// App.config appSettings, "" when unset.
using System.Configuration;

namespace Node.Core.Biz.Objects
{
    /// <summary>
    /// The node's mail server and proxy settings.
    /// </summary>
    public class SystemConfiguration
    {
        private static string Get(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? "";
        }

        public string GetEmailServerHost() { return Get("EmailServerHost"); }

        /// <summary>
        /// The mail server port; 25 when unset.
        /// </summary>
        public int GetEmailServerPort()
        {
            int port;
            return int.TryParse(Get("EmailServerPort"), out port) ? port : 25;
        }

        public string GetEmailServerUserID() { return Get("EmailServerUserID"); }

        public string GetEmailServerPassword() { return Get("EmailServerPassword"); }

        public string GetEmailServerFrom() { return Get("EmailServerFrom"); }

        public string GetProxyHost() { return Get("ProxyHost"); }

        public string GetProxyUID() { return Get("ProxyUID"); }

        public string GetProxyPWD() { return Get("ProxyPWD"); }
    }
}
