namespace Ixmeno.ObjectText;

/// <summary>
/// A node that holds a text value.
/// </summary>
public class OTFieldNode : OTNode, IOTListedNode
{
    private string _value;

    internal OTFieldNode(string value)
    {
        _value = value;
    }

    public string Value
    {
        get => _value;
        set => _value = value ?? throw new ArgumentNullException(nameof(value));
    }

    /// <summary>
    /// Puts a field with the value in the place of <paramref name="node"/> and returns it; a node that already is a
    /// field only gets the new value.
    /// </summary>
    public static OTFieldNode Replace(IOTNode node, string value)
    {
        ArgumentNullException.ThrowIfNull(value);
        if (node is OTFieldNode field)
        {
            field.Value = value;
            return field;
        }
        return Swap(node, new OTFieldNode(value));
    }
}
