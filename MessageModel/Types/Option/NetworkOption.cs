namespace LanvaNo.Types.Option
{
    /// <summary>
    /// The network page: the proxy, the firewall and the server that the program talks to. The
    /// schemes and types are kept by name.
    /// </summary>
    public class NetworkOption
    {
        public bool ProxyAutoDetect { get; set; } = true;
        public string ProxyAuthScheme { get; set; }
        public string ProxyServer { get; set; }
        public int? ProxyPort { get; set; }
        public string ProxyUser { get; set; }
        public string ProxyPassword { get; set; }
        public bool FirewallAutoDetect { get; set; } = true;
        public string FirewallType { get; set; }
        public string FirewallHost { get; set; }
        public int? FirewallPort { get; set; }
        public string FirewallUser { get; set; }
        public string FirewallPassword { get; set; }
        public bool ServerAutoDetect { get; set; } = true;
        public string CustomServerHost { get; set; }
        public int NetworkTimeout { get; set; } = 60;
    }
}
