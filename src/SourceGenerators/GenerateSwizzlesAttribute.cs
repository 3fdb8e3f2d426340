namespace Ixmeno.SourceGenerators;

/// <summary>
/// Marks a type for swizzle members that map its components (<c>from</c>) onto a target type's components
/// (<c>to</c>). This is a marker only: no generator runs, and the swizzles that are used are written by hand.
/// </summary>
[AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class, AllowMultiple = true)]
public class GenerateSwizzlesAttribute : Attribute
{
    public GenerateSwizzlesAttribute(string[] from, string targetType, string[] to)
    {
    }

    public GenerateSwizzlesAttribute(string[] from, Type targetType, string[] to)
    {
    }
}
