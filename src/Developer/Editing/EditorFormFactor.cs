namespace Ixmeno.Developer.Editing;

/// <summary>
/// How an editor takes its place among the members of its owner: in the member's row, or under a
/// header that expands it below (or opens it in a window of its own).
/// </summary>
public sealed class EditorFormFactor
{
    public static EditorFormFactor Inline { get; } = new();
    public static EditorFormFactor ExpandableBelowOrPopout { get; } = new();

    private EditorFormFactor()
    {
    }
}
