/*
 * Exposes authority availability as a flag and two events, plus a settable IQ request handler.
 */
using System;

namespace MellaLor.Utilities.ElvoLix
{
    public interface IElvoLixHandler
    {
        event Action OnHandlerAvailable;
        event Action OnHandlerUnavailable;
        bool AuthorityAvailable { get; }
        ElvoLixHandler.IQRequest IQRequestHandler { get; set; }
    }
}
