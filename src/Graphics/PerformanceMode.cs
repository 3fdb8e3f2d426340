namespace Ixmeno.Graphics;

/// <summary>
/// How often GPU data is expected to change after creation. Immutable is the default.
/// </summary>
public enum PerformanceMode
{
    /// <summary>Never changes after creation.</summary>
    Immutable,
    /// <summary>Changes rarely.</summary>
    Static,
    /// <summary>Changes often.</summary>
    Dynamic,
    /// <summary>Rewritten about every time it is used.</summary>
    DynamicStreaming,
}
