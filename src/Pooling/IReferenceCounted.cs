namespace Ixmeno.Pooling;

/// <summary>
/// An object destroyed when its last holder releases it.
/// </summary>
public interface IReferenceCounted
{
    bool IsDestroyed { get; }

    /// <summary>
    /// Adds a holder; disposing the result releases it again.
    /// </summary>
    IDisposable Retain();

    void Release();
}
