namespace Ixmeno.Pooling;

/// <summary>
/// Creates a new instance when the pool has none to hand out.
/// </summary>
public delegate T Allocator<T>();
