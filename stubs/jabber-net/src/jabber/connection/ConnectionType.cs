// Stand-in replacing the jabber-net library, which is not served. Written from the calls this
// repository makes: only the members it uses.
namespace jabber.connection
{
    /// <summary>How JabberClient reaches the server: a plain TCP socket.</summary>
    public enum ConnectionType
    {
        Socket
    }
}
