namespace Ixmeno.IO;

/// <summary>
/// A file path that is stored made absolute, against the current directory when it is given relative.
/// </summary>
public class AbsolutePath : FilePath
{
    public AbsolutePath(string path) : base(System.IO.Path.GetFullPath(path))
    {
    }
}
