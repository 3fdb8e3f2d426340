namespace Ixmeno.ObjectText;

/// <summary>
/// A node whose children are named. Names are compared ignoring case.
/// </summary>
public class OTGroupNode : OTParentNode, IOTListedNode
{
    private readonly Dictionary<string, OTNode> _byName = new(StringComparer.InvariantCultureIgnoreCase);

    internal OTGroupNode()
    {
    }

    /// <summary>
    /// The child with the given name.
    /// </summary>
    /// <exception cref="KeyNotFoundException">There is no child with that name.</exception>
    public IOTNode this[string name] => GetChild(name) ?? throw new KeyNotFoundException($"The group at \"{PathWithFile}\" has no child named \"{name}\".");

    public bool Contains(string name) => _byName.ContainsKey(name);

    internal OTNode? GetChild(string name) => _byName.TryGetValue(name, out OTNode? child) ? child : null;

    private protected override void OnChildAdded(OTNode child) => _byName.Add(child.Name, child);
    private protected override void OnChildReplaced(OTNode old, OTNode replacement) => _byName[replacement.Name] = replacement;
    private protected override void OnChildRemoved(OTNode child) => _byName.Remove(child.Name);

    /// <summary>
    /// Puts a group in the place of <paramref name="node"/> and returns it; a node that already is a group is kept
    /// with its children. When <paramref name="names"/> is given, the group is left with exactly those children:
    /// missing ones are added as void nodes, or as the values <paramref name="definingTexts"/> gives in the same order.
    /// </summary>
    public static OTGroupNode Replace(IOTNode node, IEnumerable<string>? names = null, IEnumerable<string>? definingTexts = null)
    {
        OTGroupNode group = node as OTGroupNode ?? Swap(node, new OTGroupNode());
        if (names is not null)
        {
            List<string> nameList = names.ToList();
            List<string>? texts = definingTexts?.ToList();
            if (texts is not null && texts.Count != nameList.Count)
            {
                throw new ArgumentException("There must be one defining text for each name.", nameof(definingTexts));
            }
            foreach (OTNode child in group.Children.Where(c => !nameList.Contains(c.Name, StringComparer.InvariantCultureIgnoreCase)).ToList())
            {
                group.RemoveChild(child);
            }
            for (int i = 0; i < nameList.Count; i++)
            {
                OTNode? existing = group.GetChild(nameList[i]);
                if (texts is not null)
                {
                    OTNode value = OTParser.ParseValue(texts[i], group.FileRoot?.FilePath);
                    if (existing is null)
                    {
                        group.AddChild(value, nameList[i]);
                    }
                    else
                    {
                        group.ReplaceChild(existing, value);
                    }
                }
                else if (existing is null)
                {
                    group.AddChild(new OTVoidNode(), nameList[i]);
                }
            }
        }
        return group;
    }
}
