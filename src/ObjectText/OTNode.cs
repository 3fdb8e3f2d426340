using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Ixmeno.ObjectText;

/// <summary>
/// Base of all ObjectText nodes.
/// </summary>
public abstract class OTNode : IOTNode
{
    // Deeper chains of references than this are taken to be circular.
    private const int MAX_REFERENCE_DEPTH = 64;

    private string _name = string.Empty;

    /// <summary>
    /// Position of the node among its parent's children.
    /// </summary>
    internal int Index { get; private set; }

    public OTParentNode? Parent { get; private set; }

    public string Name => Parent is OTListNode ? Index.ToString(CultureInfo.InvariantCulture) : _name;

    public string PathWithFile
    {
        get
        {
            string path = GetPath();
            return FileRoot?.FilePath is { } file ? (string)file + ":" + path : path;
        }
    }

    public OTFileNode? FileRoot => Root as OTFileNode;

    /// <summary>
    /// The topmost node of the tree this node is in.
    /// </summary>
    internal OTNode Root
    {
        get
        {
            OTNode node = this;
            while (node.Parent is not null)
            {
                node = node.Parent;
            }
            return node;
        }
    }

    private protected OTNode()
    {
    }

    internal void Attach(OTParentNode parent, string name, int index)
    {
        Parent = parent;
        _name = name;
        Index = index;
    }

    internal void SetIndex(int index)
    {
        Index = index;
    }

    internal void Detach()
    {
        Parent = null;
    }

    /// <summary>
    /// The node's '/'-separated path from its root.
    /// </summary>
    internal string GetPath()
    {
        if (Parent is null)
        {
            return string.Empty;
        }
        string parentPath = Parent.GetPath();
        return parentPath.Length == 0 ? Name : parentPath + "/" + Name;
    }

    public bool ExistsAtPath(string path, bool followReferences)
    {
        return Find(path, followReferences, 0) is not null;
    }

    public bool TryFindAtPath(string path, [NotNullWhen(true)] out IOTNode? node, bool followReferences)
    {
        node = Find(path, followReferences, 0);
        return node is not null;
    }

    public IOTNode? FindAtPath(string path, bool followReferences)
    {
        return Find(path, followReferences, 0);
    }

    /// <summary>
    /// Finds the node at the path; empty segments are skipped. A reference that cannot be resolved counts as not found.
    /// </summary>
    internal OTNode? Find(string path, bool followReferences, int depth)
    {
        ArgumentNullException.ThrowIfNull(path);
        OTNode? node = this;
        foreach (string segment in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            if (followReferences && node is OTReferenceNode reference)
            {
                node = reference.Resolve(depth + 1);
            }
            node = node switch
            {
                OTGroupNode group => group.GetChild(segment),
                OTListNode list => int.TryParse(segment, NumberStyles.None, CultureInfo.InvariantCulture, out int i) && i < list.Count ? list.ChildAt(i) : null,
                _ => null,
            };
            if (node is null)
            {
                return null;
            }
        }
        if (followReferences && node is OTReferenceNode finalReference)
        {
            node = finalReference.Resolve(depth + 1);
        }
        return node;
    }

    internal static void CheckReferenceDepth(int depth, OTNode node)
    {
        if (depth > MAX_REFERENCE_DEPTH)
        {
            throw new InvalidOperationException($"The references at \"{node.PathWithFile}\" are circular.");
        }
    }

    public string GetDefiningText()
    {
        return OTWriter.WriteValue(this);
    }

    public void Format(IOTFormatter formatter)
    {
        ArgumentNullException.ThrowIfNull(formatter);
        formatter.Format(this);
    }

    public override string ToString()
    {
        return PathWithFile;
    }

    /// <summary>
    /// Finds or makes the node at the '/'-separated path below <paramref name="dest"/>. A node on the way that
    /// cannot hold children becomes a group, <paramref name="dest"/> included (then the reference is updated).
    /// New nodes are void; in a list the segment is an index, and the index equal to the count appends. With an
    /// empty path, <paramref name="dest"/> itself is made a group, so an object without members is written as <c>{}</c>.
    /// </summary>
    public static IOTNode MakeAtPath(ref IOTNode dest, string path)
    {
        ArgumentNullException.ThrowIfNull(dest);
        ArgumentNullException.ThrowIfNull(path);
        OTNode node = dest as OTParentNode ?? OTGroupNode.Replace(dest);
        dest = node;
        foreach (string segment in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            if (node is not OTParentNode)
            {
                node = OTGroupNode.Replace(node);
            }
            if (node is OTGroupNode group)
            {
                node = group.GetChild(segment) ?? group.AddChild(new OTVoidNode(), segment);
            }
            else
            {
                var list = (OTListNode)node;
                if (!int.TryParse(segment, NumberStyles.None, CultureInfo.InvariantCulture, out int index) || index > list.Count)
                {
                    throw new ArgumentException($"\"{segment}\" is not an index of the list at \"{list.PathWithFile}\", which has {list.Count} items.", nameof(path));
                }
                node = index < list.Count ? list.ChildAt(index) : list.AddChild(new OTVoidNode(), string.Empty);
            }
        }
        return node;
    }

    /// <summary>
    /// Puts <paramref name="replacement"/> in the place of <paramref name="node"/> in its parent.
    /// </summary>
    private protected static T Swap<T>(IOTNode node, T replacement) where T : OTNode
    {
        ArgumentNullException.ThrowIfNull(node);
        var old = (OTNode)node;
        if (old.Parent is null)
        {
            throw new InvalidOperationException($"The root node \"{old.PathWithFile}\" cannot be replaced by a {typeof(T).Name}.");
        }
        old.Parent.ReplaceChild(old, replacement);
        return replacement;
    }
}
