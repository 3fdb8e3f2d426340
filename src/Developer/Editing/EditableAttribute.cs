namespace Ixmeno.Developer.Editing;

/// <summary>
/// Shows a field or property in the editor.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
public class EditableAttribute : Attribute
{
    /// <summary>
    /// The label of the member; the member's name when null.
    /// </summary>
    public string? Name { get; set; }
    /// <summary>
    /// The value may be replaced by a new object of any creatable type assignable to the member.
    /// </summary>
    public bool Polymorphic { get; set; }
    /// <summary>
    /// The elements of the collection may be of any creatable type assignable to the element type.
    /// </summary>
    public bool ElementsPolymorphic { get; set; }
    /// <summary>
    /// The value may be set to null.
    /// </summary>
    public bool Nullable { get; set; }
    /// <summary>
    /// A string is edited in a multi-line field.
    /// </summary>
    public bool MultiLine { get; set; }
}
