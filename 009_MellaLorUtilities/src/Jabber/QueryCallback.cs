using jabber.protocol.client;

namespace MellaLor.Utilities.Jabber
{
    /// <summary>
    /// Receives the answer (result or error IQ) to a query sent through an ElvoLixHandler; state is
    /// the object given when the query was sent.
    /// </summary>
    public delegate void QueryCallback(object sender, IQ response, object state);
}
