namespace Ixmeno.Network;

/// <summary>
/// The width of the aliases an <see cref="AliasManager{TData}"/> writes in place of repeated data.
/// </summary>
public enum AliasSize
{
    /// <summary>No aliases: the full data is written with every message.</summary>
    None,

    /// <summary>8-bit aliases.</summary>
    Bits8,

    /// <summary>16-bit aliases.</summary>
    Bits16,

    /// <summary>32-bit aliases.</summary>
    Bits32
}
