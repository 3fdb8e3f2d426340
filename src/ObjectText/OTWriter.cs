using System.Text;

namespace Ixmeno.ObjectText;

/// <summary>
/// Writes ObjectText nodes as text that <see cref="OTParser"/> reads back to the same nodes.
/// </summary>
internal static class OTWriter
{
    /// <summary>
    /// The text of a node's value.
    /// </summary>
    public static string WriteValue(OTNode node)
    {
        var sb = new StringBuilder();
        WriteValue(sb, node, 0);
        return sb.ToString();
    }

    /// <summary>
    /// The text of a file: its entries, one per line, without braces.
    /// </summary>
    public static string WriteFile(OTFileNode root)
    {
        var sb = new StringBuilder();
        WriteEntries(sb, root, 0);
        return sb.ToString();
    }

    private static void WriteEntries(StringBuilder sb, OTGroupNode group, int indent)
    {
        foreach (IOTNode child in group)
        {
            sb.Append('\t', indent).Append(FormatText(child.Name)).Append(" =");
            if (child is not OTVoidNode)
            {
                sb.Append(' ');
                WriteValue(sb, (OTNode)child, indent);
            }
            sb.Append('\n');
        }
    }

    private static void WriteValue(StringBuilder sb, OTNode node, int indent)
    {
        switch (node)
        {
            case OTFieldNode field:
                sb.Append(FormatText(field.Value));
                break;
            case OTReferenceNode reference:
                sb.Append('&').Append(FormatText(reference.TargetPath));
                break;
            case OTGroupNode group:
                if (group.Count == 0)
                {
                    sb.Append("{}");
                    break;
                }
                sb.Append("{\n");
                WriteEntries(sb, group, indent + 1);
                sb.Append('\t', indent).Append('}');
                break;
            case OTListNode list:
                WriteList(sb, list, indent);
                break;
        }
    }

    /// <summary>
    /// Items are separated by commas; a trailing comma is ignored on reading, so a last item that is void gets one
    /// more. Lists that hold groups are written one item per line.
    /// </summary>
    private static void WriteList(StringBuilder sb, OTListNode list, int indent)
    {
        bool multiline = HoldsGroup(list);
        sb.Append(multiline ? "(\n" : "(");
        for (int i = 0; i < list.Count; i++)
        {
            OTNode item = list.ChildAt(i);
            bool last = i == list.Count - 1;
            if (multiline)
            {
                sb.Append('\t', indent + 1);
            }
            else if (i > 0)
            {
                sb.Append(item is OTVoidNode ? "," : ", ");
            }
            WriteValue(sb, item, indent + 1);
            if (multiline && (!last || item is OTVoidNode))
            {
                sb.Append(',');
            }
            else if (!multiline && last && item is OTVoidNode)
            {
                sb.Append(',');
            }
            if (multiline)
            {
                sb.Append('\n');
            }
        }
        if (multiline)
        {
            sb.Append('\t', indent);
        }
        sb.Append(')');
    }

    private static bool HoldsGroup(OTListNode list)
    {
        return list.Any(item => item is OTGroupNode || (item is OTListNode inner && HoldsGroup(inner)));
    }

    /// <summary>
    /// Text that holds syntax characters, control characters, or space at either end is quoted, and so is empty text.
    /// </summary>
    private static string FormatText(string text)
    {
        bool quote = text.Length == 0 || char.IsWhiteSpace(text[0]) || char.IsWhiteSpace(text[^1]) ||
            text.Any(c => c is ',' or '(' or ')' or '{' or '}' or ';' or '=' or '&' or '"' || char.IsControl(c));
        return quote ? StringTools.FormatString(text, forceFormat: true) : text;
    }
}
