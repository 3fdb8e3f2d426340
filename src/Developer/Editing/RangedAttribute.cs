namespace Ixmeno.Developer.Editing;

/// <summary>
/// Keeps a number member between Min and Max in the editor, optionally edited with a slider.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
public class RangedAttribute : Attribute
{
    public RangedAttribute(float min, float max)
    {
        Min = min;
        Max = max;
    }

    public float Min { get; }
    public float Max { get; }
    /// <summary>
    /// Edits the number with a slider instead of a text field.
    /// </summary>
    public bool HasSlider { get; set; }
    /// <summary>
    /// The slider's step; its value is rounded to a multiple of it. Zero steps by a hundredth of
    /// the range without rounding.
    /// </summary>
    public float SliderInterval { get; set; }
}
