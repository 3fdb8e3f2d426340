namespace Ixmeno.IO;

/// <summary>
/// A path to a file. Two paths are equal when they lead to the same full path.
/// </summary>
public class FilePath : IEquatable<FilePath>
{
    private readonly string _path;
    private string? _fullPath;

    protected FilePath(string path)
    {
        _path = path ?? throw new ArgumentNullException(nameof(path));
    }

    /// <summary>
    /// The path made absolute and normalized, against the current directory when it is relative.
    /// </summary>
    private string FullPath => _fullPath ??= _path.Length == 0 ? _path : System.IO.Path.GetFullPath(_path);

    public bool Equals(FilePath? other)
    {
        return other is not null && string.Equals(FullPath, other.FullPath, StringComparison.Ordinal);
    }

    /// <summary>
    /// Also compares with a path given as a string.
    /// </summary>
    public override bool Equals(object? obj)
    {
        return obj is FilePath path ? Equals(path) : obj is string str && Equals(new FilePath(str));
    }

    public override int GetHashCode()
    {
        return StringComparer.Ordinal.GetHashCode(FullPath);
    }

    public override string ToString()
    {
        return _path;
    }

    public static explicit operator FilePath?(string? path)
    {
        return path is null ? null : new FilePath(path);
    }

    public static implicit operator string?(FilePath? path)
    {
        return path?._path;
    }
}
