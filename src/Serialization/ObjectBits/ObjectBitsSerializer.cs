using Ixmeno.ObjectBits;
using Ixmeno.Serialization.Base;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Ixmeno.Serialization.ObjectBits;

/// <summary>
/// Extension methods that make working with ObjectBits data types easier.
/// </summary>
public static class Extensions
{
    /// <summary>
    /// Tries to find or make a node as a child of this node, using the specified path. If a node does not exist at the specified path, then it is created and set to a default value.
    /// </summary>
    /// <param name="node">Node to get the child from.</param>
    /// <param name="path">
    /// Path to the child node to find or make, relative to the specified node.
    /// Nodes along the path should be separated by a forward slash ('/').
    /// The path is case sensitive and no parsing is done; thus escape sequences such as &quot;\n&quot; are not considered to represent a newline and all special characters are interpretted literally.
    /// </param>
    /// <returns>The found or made node.</returns>
    public static OBNode MakeAtPath(this OBNode node, string path)
    {
        if (node is null)
        {
            throw new ArgumentNullException(nameof(node));
        }
        if (path is null)
        {
            throw new ArgumentNullException(nameof(path));
        }
        // Empty segments are skipped, so "a//b", "/a/b" and "a/b/" all resolve like "a/b", and ""
        // returns the node itself.
        int begin = 0;
        // Stops at i == path.Length so the last segment is handled without a trailing slash.
        for (int i = 0; i <= path.Length; i++)
        {
            if (i >= path.Length || path[i] == '/')
            {
                if (i > begin)
                {
                    string key = path.Substring(begin, i - begin);
                    // Creates any missing node along the way. Intermediate nodes come into
                    // existence even if the caller writes nothing to them.
                    node = node.GetOrMakeChild(key);
                }
                begin = i + 1;
            }
        }
        return node;
    }

    /// <summary>
    /// Finds a child node relative to this node, using the specified path.
    /// </summary>
    /// <param name="node">Node to get the child from.</param>
    /// <param name="path">
    /// Path to the child node to find and return, relative to the specified node.
    /// Nodes along the path should be separated by a forward slash ('/').
    /// The path is case sensitive and no parsing is done; thus escape sequences such as &quot;\n&quot; are not considered to represent a newline and all special characters are interpretted literally.
    /// </param>
    /// <returns>The node at the specified path relative to the specified node.</returns>
    /// <remarks>If a node along the specified path is a list node then the next part of the path must be a valid unsigned decimal integer that represents the zero-based index of the node to find.</remarks>
    public static OBNode GetAtPath(this OBNode node, string path)
    {
        if (!TryGetAtPath(node, path, out OBNode? found))
        {
            throw new InvalidOperationException("Could not find node at path \"" + path + "\".");
        }
        return found;
    }

    /// <summary>
    /// Tries to find a child node relative to this node, using the specified path.
    /// </summary>
    /// <param name="node">Node to get the child from.</param>
    /// <param name="path">
    /// Path to the child node to find and return, relative to the specified node.
    /// Nodes along the path should be separated by a forward slash ('/').
    /// The path is case sensitive and no parsing is done; thus escape sequences such as &quot;\n&quot; are not considered to represent a newline and all special characters are interpretted literally.
    /// </param>
    /// <param name="found">The child node, if found.</param>
    /// <returns>True if the node was found at the specified path, otherwise false.</returns>
    /// <remarks>If a node along the specified path is a list node then the next part of the path must be a valid unsigned decimal integer that represents the zero-based index of the node to find.</remarks>
    public static bool TryGetAtPath(this OBNode node, string path, [MaybeNullWhen(false)] out OBNode found)
    {
        if (node is null)
        {
            throw new ArgumentNullException(nameof(node));
        }
        if (path is null)
        {
            throw new ArgumentNullException(nameof(path));
        }
        int begin = 0;
        for (int i = 0; i <= path.Length; i++)
        {
            if (i >= path.Length || path[i] == '/')
            {
                if (i > begin)
                {
                    string key = path.Substring(begin, i - begin);
                    switch (node.NodeType)
                    {
                        // In list nodes a segment is a zero-based index. For example, "items/2"
                        // picks the third child and fails when there are only two.
                        case OBNodeType.ChildList:
                            {
                                // A non-number, a negative number or an out-of-range index all
                                // make the lookup fail rather than throw.
                                if (int.TryParse(key, out int index) && index >= 0 && index < node.ChildCount)
                                {
                                    node = node[index];
                                }
                                else
                                {
                                    found = null;
                                    return false;
                                }
                                break;
                            }
                        case OBNodeType.ChildMap:
                            {
                                if (node.TryGetChild(key, out OBNode? child))
                                {
                                    node = child;
                                }
                                else
                                {
                                    found = null;
                                    return false;
                                }
                                break;
                            }
                        // Leaf, null and other non-container nodes have no children, so any
                        // further segment fails.
                        default:
                            {
                                found = null;
                                return false;
                            }
                    }
                }
                begin = i + 1;
            }
        }
        found = node;
        return true;
    }

    /// <summary>
    /// Tells whether a node exists as a child of this node.
    /// </summary>
    /// <param name="node">Node to get the child from.</param>
    /// <param name="path">
    /// Path to the child node to find, relative to the specified node.
    /// Nodes along the path should be separated by a forward slash ('/').
    /// The path is case sensitive and no parsing is done; thus escape sequences such as &quot;\n&quot; are not considered to represent a newline and all special characters are interpretted literally.
    /// </param>
    /// <returns>True if the child node exists, otherwise false.</returns>
    public static bool ExistsAtPath(this OBNode node, string path)
    {
        if (node is null)
        {
            throw new ArgumentNullException(nameof(node));
        }
        if (path is null)
        {
            throw new ArgumentNullException(nameof(path));
        }
        int begin = 0;
        for (int i = 0; i <= path.Length; i++)
        {
            if (i >= path.Length || path[i] == '/')
            {
                if (i > begin)
                {
                    string key = path.Substring(begin, i - begin);
                    // Each segment is looked up with TryGetChild. Unlike TryGetAtPath, list
                    // indices are not parsed here.
                    if (!node.TryGetChild(key, out OBNode? child))
                    {
                        return false;
                    }
                    node = child;
                }
                begin = i + 1;
            }
        }
        return true;
    }
}

/// <summary>
/// Serializer that stores serialized object instances and their serialized data into an ObjectBits tree.
/// </summary>
public class ObjectBitsSerializer : BasePathSerializer<ObjectBitsSerializer, OBNode, OBNode, OBNode, IObjectBitsSerializable, IObjectBitsSerializer, IObjectBitsDeserializer, IObjectBitsContentDeserializable, IObjectBitsContentDeserializer, ObjectBitsConstructorAttribute>
{
    /// <summary>
    /// Create a new ObjectBitsSerializer instance.
    /// </summary>
    /// <param name="registerDefaults">True if all the default serialization rules should be registered when creating this serializer, otherwise false.</param>
    public ObjectBitsSerializer(bool registerDefaults = true) : base(registerDefaults)
    {
    }

    /// <summary>
    /// Create a new ObjectBitsSerializer instance that is initialized with the same serialization rules as the specified base serializer.
    /// </summary>
    /// <param name="baseSerializer">Serializer to copy rules from.</param>
    public ObjectBitsSerializer(ObjectBitsSerializer baseSerializer) : base(baseSerializer)
    {
    }

    protected override string GetSourceName(OBNode source)
    {
        // Binary nodes have no names or paths, so the node type is the only label available for
        // messages.
        return source.NodeType.ToString();
    }

    protected override string GetDestName(OBNode dest)
    {
        return dest.NodeType.ToString();
    }

    protected override bool SourceHasPath(OBNode source, string path)
    {
        return source.ExistsAtPath(path);
    }

    protected override bool SourceHasPaths(OBNode source, List<string> paths)
    {
        return paths.Any(p => source.ExistsAtPath(p));
    }

    protected override void LogSourceInfo(OBNode source)
    {
    }

    protected override OBNode GetSourceAtPath(OBNode source, string path)
    {
        if (source.TryGetAtPath(path, out OBNode? node))
        {
            return node;
        }
        throw new DeserializeException("Unable to find child node \"" + path + "\".");
    }

    protected override OBNode GetSourceAtPaths(OBNode source, List<string> paths)
    {
        if (paths.Count == 0)
        {
            throw new ArgumentException("Must specify at least one path.");
        }
        if (paths.Count == 1)
        {
            return GetSourceAtPath(source, paths[0]);
        }
        foreach (string path in paths)
        {
            if (source.TryGetAtPath(path, out OBNode? node))
            {
                return node;
            }
        }
        throw new DeserializeException("Unable to find child node \"" + paths[0] + "\" or any of its aliases.");
    }

    protected override OBNode MakeDestAtPath(ref OBNode dest, string path)
    {
        return dest.MakeAtPath(path);
    }

    protected override bool SourceIsNull(OBNode source)
    {
        return source.NodeType == OBNodeType.Null;
    }

    protected override bool TryPutNullToDest(ref OBNode dest)
    {
        // Unlike the text serializer, the node is changed in place rather than replaced.
        dest.ChangeToNull();
        return true;
    }

    protected override object GetSourceTrackingKey(OBNode source, out bool keyIsLockable)
    {
        keyIsLockable = true;
        return source;
    }

    protected override object GetDestTrackingKey(OBNode dest)
    {
        // Binary nodes are their own tracking keys and symlinks because a link can point straight
        // at a node.
        return dest;
    }

    protected override void PutTrackingKeyToDest(ref OBNode dest, object trackingKey)
    {
        // Turns dest into a link to the node saved earlier, which keeps shared references shared.
        dest.ChangeToLink((OBNode)trackingKey);
    }

    protected override object GetGenericSourceKey(OBNode source)
    {
        return source;
    }

    protected override object GetGenericDestKey(OBNode dest)
    {
        return dest;
    }

    protected override OBNode GetSymlinkForDest(OBNode dest)
    {
        return dest;
    }

    protected override OBNode GetDestFromSymlink(OBNode symlink)
    {
        return symlink;
    }
     
    protected override OBNode DereferenceSource(OBNode source)
    {
        // A broken or missing link target is reported as a deserialize error instead of returning
        // null.
        return source.FinalLinkTarget ?? throw new DeserializeException("Unable to dereference source OBNode.");
    }

    protected override IObjectSaver? CreateObjectSaverForSource(OBNode source)
    {
        // No object saver exists for binary trees, so callers get null.
        return null;
    }

    protected override IObjectSaver? CreateObjectSaverForDest(OBNode dest)
    {
        return null;
    }

    protected override ObjectBitsSerializer CreateNewSerializer(bool registerDefaults)
    {
        return new ObjectBitsSerializer(registerDefaults);
    }

    protected override ObjectBitsSerializer CreateNewSerializer(ObjectBitsSerializer baseSerializer)
    {
        return new ObjectBitsSerializer(baseSerializer);
    }

    protected override bool AllowsConstructorParameterType(Type argType)
    {
        // Besides the base types, constructors may take the node's raw bytes as a stream or
        // reader.
        return base.AllowsConstructorParameterType(argType) || argType == typeof(MemoryStream) || argType == typeof(BinaryReader);
    }

    protected override bool TryGetConstructorArgument(Type argType, OBNode source, ProgressTracker? pt, MemberInfo? member, [MaybeNullWhen(false)] out object arg)
    {
        if (argType == typeof(MemoryStream))
        {
            // Each argument gets a new stream over source.Data, so several constructors or
            // parameters do not share a read position.
            arg = new MemoryStream(source.Data);
            return true;
        }
        if (argType == typeof(BinaryReader))
        {
            arg = new BinaryReader(new MemoryStream(source.Data));
            return true;
        }
        return base.TryGetConstructorArgument(argType, source, pt, member, out arg);
    }
}
