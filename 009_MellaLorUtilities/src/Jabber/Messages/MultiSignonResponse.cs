using MellaLor.Utilities.ElvoLix.Signon;

namespace MellaLor.Utilities.Jabber.Messages
{
    /// <summary>
    /// The tray's answer to a <see cref="MultiSignonRequest"/>: one sign-on per registration key and
    /// the profile they belong to. Canceled is set when the user closed the sign-on screen.
    /// </summary>
    public class MultiSignonResponse
    {
        public SignonList Signons { get; set; }
        public string ProfileIdentifier { get; set; }
        public bool Canceled { get; set; }
    }
}
