/*
 * Counts the holders of an object, starting at one. Retain adds a holder and Release removes one,
 * calling Destroy when the count reaches zero. Dispose releases one holder, so a using block
 * around Retain() pairs the two calls.
 */
namespace Ixmeno.Pooling;

public abstract class ReferenceCounted : IReferenceCounted, IDisposable
{
    protected int _refCount = 1;

    protected ReferenceCounted()
    {
    }

    public bool IsDestroyed => _refCount == 0;

    public IDisposable Retain()
    {
        if (IsDestroyed)
        {
            throw new InvalidOperationException(
                "Cannot retain an object whose reference count is zero and thus has been destroyed.");
        }

        // Interlocked, because the network retains and releases one message on several threads.
        Interlocked.Increment(ref _refCount);
        return this;
    }

    public void Release()
    {
        if (IsDestroyed)
        {
            throw new InvalidOperationException(
                "Cannot further release an object whose reference count is zero and thus has been destroyed.");
        }

        // Only the caller whose decrement lands exactly on zero runs Destroy, so it runs once even
        // when releases race.
        if (Interlocked.Decrement(ref _refCount) == 0)
        {
            Destroy();
        }
    }

    void IDisposable.Dispose()
    {
        Release();
    }

    protected abstract void Destroy();
}
