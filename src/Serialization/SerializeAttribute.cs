namespace Ixmeno.Serialization;

/// <summary>
/// Includes a field or property in reflective serialization and sets how it is written and read.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
public class SerializeAttribute : SerializerSpecificAttribute
{
    /// <summary>
    /// Whether the member is read. A member with Read false is skipped when reading.
    /// </summary>
    public bool Read { get; set; } = true;
    /// <summary>
    /// Whether the member is written. A member with Write false is skipped when writing.
    /// </summary>
    public bool Write { get; set; } = true;
    /// <summary>
    /// Passes the enclosing member on to the member's value instead of this member.
    /// </summary>
    public bool InheritMember { get; set; }
    /// <summary>
    /// Whether the member may be missing from the source.
    /// </summary>
    public bool Optional { get; set; }
    /// <summary>
    /// Reads into the instance the member already holds instead of replacing it.
    /// </summary>
    public bool ReadContentOnly { get; set; }
    public WriteFlags WriteFlags { get; set; }
    public ReadFlags ReadFlags { get; set; }
    /// <summary>
    /// Name the member is stored under, instead of its own name.
    /// </summary>
    public string? Alias { get; set; }
    /// <summary>
    /// Further names the member is read from when the main name is missing.
    /// </summary>
    public string[]? AlternateAliases { get; set; }
    /// <summary>
    /// Share of the enclosing object's progress that this member takes.
    /// </summary>
    public float ProgressWeight { get; set; } = 1f;
    public Type? OverrideSerializer { get; set; }
    public Type? OverrideDeserializer { get; set; }
    public Type? OverrideContentDeserializer { get; set; }
    /// <summary>
    /// Value given to an optional member that is missing from the source; null leaves the member as it is.
    /// </summary>
    public object? DefaultValue { get; set; }
}
