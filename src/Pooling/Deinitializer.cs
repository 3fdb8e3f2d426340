namespace Ixmeno.Pooling;

/// <summary>
/// Resets an instance before it goes back into the pool.
/// </summary>
public delegate void Deinitializer<T>(T obj);
