using Ixmeno.IO;

namespace Ixmeno.ObjectText;

/// <summary>
/// The root of an ObjectText tree: a group that is the content of a file, written without braces.
/// </summary>
public class OTFileNode : OTGroupNode
{
    /// <summary>
    /// The file the tree is saved to, or null.
    /// </summary>
    public AbsolutePath? FilePath { get; }

    /// <summary>
    /// Creates an empty tree that is saved to the given file.
    /// </summary>
    public OTFileNode(AbsolutePath? filePath = null)
    {
        FilePath = filePath;
    }

    /// <summary>
    /// Reads and parses an ObjectText file.
    /// </summary>
    /// <exception cref="FormatException">The text is not valid ObjectText; the message tells where.</exception>
    public static OTFileNode Load(string filePath)
    {
        var path = new AbsolutePath(filePath);
        return OTParser.ParseFile(File.ReadAllText(path), path);
    }

    /// <summary>
    /// Parses ObjectText text; <paramref name="filePath"/> is the file it belongs to, if any.
    /// </summary>
    /// <exception cref="FormatException">The text is not valid ObjectText; the message tells where.</exception>
    public static OTFileNode Parse(string text, string? filePath = null)
    {
        ArgumentNullException.ThrowIfNull(text);
        return OTParser.ParseFile(text, filePath is null ? null : new AbsolutePath(filePath));
    }

    /// <summary>
    /// Writes the tree to its file.
    /// </summary>
    public void Save()
    {
        if (FilePath is null)
        {
            throw new InvalidOperationException("The ObjectText tree has no file to save to.");
        }
        File.WriteAllText(FilePath, OTWriter.WriteFile(this));
    }
}
