namespace Ixmeno.Performance
{
    /// <summary>
    /// Stands in for the dedicated Lock type introduced in .NET 9.
    /// </summary>
    public sealed class LockObject
    {
    }
}
