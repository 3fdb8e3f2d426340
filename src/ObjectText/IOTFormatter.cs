namespace Ixmeno.ObjectText;

/// <summary>
/// Formats the content of an ObjectText node, for example after an object was saved into it.
/// </summary>
public interface IOTFormatter
{
    void Format(IOTNode node);
}
