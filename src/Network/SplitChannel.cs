namespace Ixmeno.Network;

/// <summary>
/// A channel split out of another channel, identified by <see cref="UniqueID"/>.
/// </summary>
public abstract class SplitChannel<TID> : ChannelBase
{
    public TID UniqueID { get; }

    protected SplitChannel(TID uniqueID)
    {
        UniqueID = uniqueID;
    }
}
