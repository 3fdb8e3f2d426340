using System.Diagnostics.CodeAnalysis;

namespace Ixmeno.ObjectText;

/// <summary>
/// A node of an ObjectText tree.
/// </summary>
public interface IOTNode
{
    /// <summary>
    /// Name of the node in its group, or its index in its list; empty for a root.
    /// </summary>
    string Name { get; }
    OTParentNode? Parent { get; }
    /// <summary>
    /// The node's path from its root, after the file's path, for messages.
    /// </summary>
    string PathWithFile { get; }
    /// <summary>
    /// The file the node belongs to, or null when its tree has no file root.
    /// </summary>
    OTFileNode? FileRoot { get; }

    /// <summary>
    /// Whether a node exists at the '/'-separated path, relative to this node. List items are named by index.
    /// </summary>
    /// <param name="followReferences">Whether reference nodes met on the path, and at its end, are followed to their targets.</param>
    bool ExistsAtPath(string path, bool followReferences);
    /// <inheritdoc cref="ExistsAtPath"/>
    bool TryFindAtPath(string path, [NotNullWhen(true)] out IOTNode? node, bool followReferences);
    /// <summary>
    /// Finds the node at the path, or returns null. <inheritdoc cref="ExistsAtPath"/>
    /// </summary>
    IOTNode? FindAtPath(string path, bool followReferences);
    /// <summary>
    /// The ObjectText text of the node's value, without its name.
    /// </summary>
    string GetDefiningText();
    void Format(IOTFormatter formatter);
}
