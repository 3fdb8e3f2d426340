namespace Ixmeno.Developer.Editing;

/// <summary>
/// Shows a parameterless method as a button in the editor.
/// </summary>
[AttributeUsage(AttributeTargets.Method, Inherited = true)]
public class InvokableAttribute : Attribute
{
    /// <summary>
    /// The button text; the method's name when null.
    /// </summary>
    public string? Name { get; set; }
}
