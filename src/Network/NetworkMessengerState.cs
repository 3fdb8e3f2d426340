namespace Ixmeno.Network;

/// <summary>
/// The lifecycle state of a <see cref="NetworkMessenger"/>.
/// </summary>
public enum NetworkMessengerState
{
    NotInitialized,
    Initializing,
    Initialized,
    ShuttingDown
}
