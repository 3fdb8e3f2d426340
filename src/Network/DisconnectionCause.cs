namespace Ixmeno.Network;

/// <summary>
/// Why a connection was closed.
/// </summary>
public enum DisconnectionCause
{
    /// <summary>The local side closed the connection.</summary>
    DeliberateLocal,

    /// <summary>The remote side closed the connection.</summary>
    DeliberateRemote,

    /// <summary>The remote side stopped responding.</summary>
    NotResponding
}
