namespace Ixmeno.Developer.Editing;

/// <summary>
/// What an editor may do with the value it shows.
/// </summary>
[Flags]
public enum EditorFlags
{
    None = 0,
    /// <summary>
    /// The value is shown but cannot be changed.
    /// </summary>
    ReadOnly = 1
}
