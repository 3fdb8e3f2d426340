namespace Ixmeno.Developer.Editing;

/// <summary>
/// Says which members of a type the editor shows through reflection.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, Inherited = true)]
public class ReflectiveEditingAttribute : Attribute
{
    /// <summary>
    /// If true, only members marked with <see cref="EditableAttribute"/> are shown; otherwise all
    /// public fields and properties are too.
    /// </summary>
    public bool Explicit { get; set; }
}
