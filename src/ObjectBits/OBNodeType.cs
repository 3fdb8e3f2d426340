namespace Ixmeno.ObjectBits;

/// <summary>
/// Kind of an <see cref="OBNode"/>. The values are written as one byte and stay below the stream markers 254 and 255.
/// </summary>
public enum OBNodeType : byte
{
    Unset = 0,
    Data = 1,
    ChildList = 2,
    ChildMap = 3,
    Link = 4,
    Null = 5,
}
