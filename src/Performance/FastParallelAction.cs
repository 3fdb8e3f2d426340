namespace Ixmeno.Performance;

/// <summary>
/// One batch of a FastParallel.For call: the slice from fromInclusive up to toExclusive, with the
/// data object passed to For.
/// </summary>
public delegate void FastParallelAction(int fromInclusive, int toExclusive, object? data);
