// Stand-in for the IPWorks network library's enums that the network option page shows: the
// proxy's authentication schemes and the firewall types. The library itself is not served by a
// package registry.
namespace nsoftware.IPWorks
{
    public enum ProxyAuthSchemes
    {
        None,
        Basic,
        Digest,
        Ntlm,
        Negotiate
    }

    public enum FirewallTypes
    {
        None,
        Tunnel,
        Socks4,
        Socks5
    }
}
