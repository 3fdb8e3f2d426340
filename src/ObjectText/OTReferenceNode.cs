namespace Ixmeno.ObjectText;

/// <summary>
/// A node that stands for another node of the same tree. It stores the target's path from the root of the tree,
/// which is how it is written: <c>&amp;path</c>.
/// </summary>
public class OTReferenceNode : OTNode, IOTListedNode
{
    internal string TargetPath { get; private set; }

    internal OTReferenceNode(string targetPath)
    {
        TargetPath = targetPath;
    }

    /// <summary>
    /// Follows this reference, and the references it leads to, to the node that is not a reference.
    /// </summary>
    /// <exception cref="InvalidOperationException">The target does not exist or the references are circular.</exception>
    public IOTNode FindFinalTarget()
    {
        return Resolve(0) ?? throw new InvalidOperationException($"The reference at \"{PathWithFile}\" leads to \"{TargetPath}\", which does not exist.");
    }

    internal OTNode? Resolve(int depth)
    {
        CheckReferenceDepth(depth, this);
        return Root.Find(TargetPath, true, depth);
    }

    /// <summary>
    /// Puts a reference to <paramref name="target"/> in the place of <paramref name="node"/> and returns it; a node
    /// that already is a reference only gets the new target. The target must be in the same tree.
    /// </summary>
    public static OTReferenceNode Replace(IOTNode node, IOTNode target)
    {
        ArgumentNullException.ThrowIfNull(node);
        ArgumentNullException.ThrowIfNull(target);
        var targetNode = (OTNode)target;
        if (targetNode.Root != ((OTNode)node).Root)
        {
            throw new InvalidOperationException($"The reference target \"{targetNode.PathWithFile}\" is not in the tree of \"{node.PathWithFile}\".");
        }
        string path = targetNode.GetPath();
        if (node is OTReferenceNode reference)
        {
            reference.TargetPath = path;
            return reference;
        }
        return Swap(node, new OTReferenceNode(path));
    }
}
