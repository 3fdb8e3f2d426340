namespace Ixmeno.Serialization;

/// <summary>
/// Tracks the progress of a long operation as a stack of weighted sub-operations. Each sub-operation has its own
/// total and takes a share of its parent's total; <see cref="Progress"/> combines them into one fraction.
/// </summary>
public class ProgressTracker
{
    private class Level
    {
        public readonly float Total;
        public readonly float Weight;
        public readonly string? Name;
        public float Done;

        public Level(float total, float weight, string? name)
        {
            Total = total;
            Weight = weight;
            Name = name;
        }
    }

    private sealed class SubOperation : IDisposable
    {
        private ProgressTracker? _tracker;

        public SubOperation(ProgressTracker tracker)
        {
            _tracker = tracker;
        }

        public void Dispose()
        {
            _tracker?.EndSubOperation();
            _tracker = null;
        }
    }

    // The bottom level is the whole operation, with a total of 1.
    private readonly List<Level> _levels = new() { new Level(1f, 1f, null) };

    /// <summary>
    /// Overall progress of the operation, from 0 to 1.
    /// </summary>
    public float Progress
    {
        get
        {
            // Works up from the innermost sub-operation: each level's fraction adds its weight's share to the
            // level below it.
            float fraction = 0f;
            for (int i = _levels.Count - 1; i >= 0; i--)
            {
                Level level = _levels[i];
                float done = level.Done;
                if (i < _levels.Count - 1)
                {
                    done += _levels[i + 1].Weight * fraction;
                }
                fraction = level.Total > 0f ? Math.Clamp(done / level.Total, 0f, 1f) : 0f;
            }
            return fraction;
        }
    }

    /// <summary>
    /// Name of the innermost named sub-operation that is running, or null.
    /// </summary>
    public string? CurrentName
    {
        get
        {
            for (int i = _levels.Count - 1; i >= 0; i--)
            {
                if (_levels[i].Name is not null)
                {
                    return _levels[i].Name;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Begins a sub-operation of the current one. Disposing the result ends it, as <see cref="EndSubOperation"/> does.
    /// </summary>
    /// <param name="totalProgress">Amount of progress that completes the sub-operation.</param>
    /// <param name="name">Name of the sub-operation, or null.</param>
    /// <param name="relativeNormalSubRange">Amount of the current operation's progress the sub-operation stands for.</param>
    public IDisposable BeginSubOperation(float totalProgress, string? name = null, float relativeNormalSubRange = 1f)
    {
        _levels.Add(new Level(totalProgress, relativeNormalSubRange, name));
        return new SubOperation(this);
    }

    /// <summary>
    /// Ends the innermost sub-operation and adds its share to the operation around it.
    /// </summary>
    public void EndSubOperation()
    {
        if (_levels.Count <= 1)
        {
            throw new InvalidOperationException("No sub-operation is running.");
        }
        Level ended = _levels[^1];
        _levels.RemoveAt(_levels.Count - 1);
        AddProgress(_levels[^1], ended.Weight);
    }

    /// <summary>
    /// Adds progress to the innermost sub-operation, up to its total.
    /// </summary>
    public void IncreaseProgress(float amount = 1f)
    {
        AddProgress(_levels[^1], amount);
    }

    private static void AddProgress(Level level, float amount)
    {
        level.Done = Math.Clamp(level.Done + amount, 0f, Math.Max(level.Total, 0f));
    }
}
