namespace MellaLor.Utilities.ElvoLix.Notifications
{
    /// <summary>
    /// The SignOnRequest is used to sign on or connect to the instant messaging chat service
    /// </summary>
    public class SignOnRequest
    {
    }

    /// <summary>
    /// The SignOffRequest is used to sign off or disconnect from the instant messaging chat service
    /// </summary>
    public class SignOffRequest
    {
    }

    /// <summary>
    /// The IsSignedOnRequest is used to check if we are signed on or not to the instant messaging chat service
    /// </summary>
    public class IsSignedOnRequest
    {
    }

    /// <summary>
    /// The ConnectRequest is used to connect to the instant messaging chat service
    /// </summary>
    public class ConnectRequest
    {
    }

    /// <summary>
    /// The DisconnectRequest is used to disconnect from the instant messaging chat service
    /// </summary>
    public class DisconnectRequest
    {
    }
}
