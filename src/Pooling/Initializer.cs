namespace Ixmeno.Pooling;

/// <summary>
/// Runs on every instance Alloc hands out, new or pooled, and may replace it.
/// </summary>
public delegate void Initializer<T>(ref T obj);
