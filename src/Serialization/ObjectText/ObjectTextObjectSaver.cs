using Ixmeno.ObjectText;

namespace Ixmeno.Serialization.ObjectText;

/// <summary>
/// Object that performs various actions to serialize objects to disk.
/// </summary>
public class ObjectTextObjectSaver : IObjectSaver
{
    private readonly ObjectTextSerializer _serializer;

    /// <summary>
    /// Node the object saver works with.
    /// </summary>
    public IOTNode Node { get; }

    /// <summary>
    /// Create a new ObjectTextObjectSaver.
    /// </summary>
    public ObjectTextObjectSaver(IOTNode node, ObjectTextSerializer serializer)
    {
        Node = node;
        _serializer = serializer;
    }

    /// <summary>
    /// Saves an object into this ObjectTextObjectSaver's node.
    /// </summary>
    /// <param name="obj">Object to save.</param>
    /// <param name="type">Type of object.</param>
    /// <param name="formatter">Formatter to format the object data with.</param>
    public void Write(object obj, Type type, IOTFormatter? formatter = null)
    {
        // Writes through the serializer first, then formats, so the formatter sees the finished
        // node content.
        _serializer.Write(Node, obj, type, WriteFlags.None, null, null);

        if (formatter is not null)
        {
            Node.Format(formatter);
        }
    }

    /// <summary>
    /// Saves any file nodes associated with the object saver's node to disk.
    /// </summary>
    public void SaveFiles()
    {
        // Saves the whole file that contains this node, not just the node.
        Node.FileRoot.Save();
    }
}
