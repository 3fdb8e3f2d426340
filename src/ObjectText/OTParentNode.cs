using System.Collections;

namespace Ixmeno.ObjectText;

/// <summary>
/// A node that holds child nodes in order.
/// </summary>
public abstract class OTParentNode : OTNode, IEnumerable<IOTNode>
{
    /// <summary>
    /// The children of a parent node, with the operations that change them.
    /// </summary>
    public sealed class ChildCollection : IEnumerable<IOTNode>
    {
        private readonly OTParentNode _owner;

        internal ChildCollection(OTParentNode owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Replaces a child with the node that the ObjectText value text defines, and returns the new node.
        /// </summary>
        public IOTNode Replace(IOTNode child, string definingText)
        {
            ArgumentNullException.ThrowIfNull(definingText);
            OTNode replacement = OTParser.ParseValue(definingText, _owner.FileRoot?.FilePath);
            _owner.ReplaceChild(_owner.OwnChild(child), replacement);
            return replacement;
        }

        /// <summary>
        /// Removes a child; returns false when the node is not a child of this parent.
        /// </summary>
        public bool Remove(IOTNode child)
        {
            return child is OTNode node && node.Parent == _owner && _owner.RemoveChild(node);
        }

        public IEnumerator<IOTNode> GetEnumerator() => ((IEnumerable<IOTNode>)_owner.Children).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    private protected readonly List<OTNode> Children = new();

    /// <summary>
    /// The children of this node.
    /// </summary>
    public ChildCollection LocalChildren { get; }

    public int Count => Children.Count;

    private protected OTParentNode()
    {
        LocalChildren = new ChildCollection(this);
    }

    internal OTNode ChildAt(int index) => Children[index];

    internal OTNode AddChild(OTNode child, string name)
    {
        child.Attach(this, name, Children.Count);
        Children.Add(child);
        OnChildAdded(child);
        return child;
    }

    internal void ReplaceChild(OTNode old, OTNode replacement)
    {
        if (replacement.Parent is not null)
        {
            throw new InvalidOperationException($"The node at \"{replacement.PathWithFile}\" already has a parent.");
        }
        int index = old.Index;
        replacement.Attach(this, old.Name, index);
        Children[index] = replacement;
        old.Detach();
        OnChildReplaced(old, replacement);
    }

    internal bool RemoveChild(OTNode child)
    {
        Children.RemoveAt(child.Index);
        for (int i = child.Index; i < Children.Count; i++)
        {
            Children[i].SetIndex(i);
        }
        child.Detach();
        OnChildRemoved(child);
        return true;
    }

    private OTNode OwnChild(IOTNode child)
    {
        if (child is not OTNode node || node.Parent != this)
        {
            throw new ArgumentException($"The node is not a child of \"{PathWithFile}\".", nameof(child));
        }
        return node;
    }

    private protected virtual void OnChildAdded(OTNode child)
    {
    }

    private protected virtual void OnChildReplaced(OTNode old, OTNode replacement)
    {
    }

    private protected virtual void OnChildRemoved(OTNode child)
    {
    }

    public IEnumerator<IOTNode> GetEnumerator() => LocalChildren.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
