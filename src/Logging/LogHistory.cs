using System.Collections;
using System.Collections.Specialized;
using Ixmeno.Gui.Components.DataBinding;

namespace Ixmeno.Logging;

/// <summary>
/// The latest log entries, oldest first, capped at MaxLogEntries with the oldest dropped first.
/// Entries may be added from any thread; CollectionChanged is raised on the thread that logs.
/// </summary>
public class LogHistory : IDataSource<LogEntry>
{
    private readonly List<LogEntry> _entries = new();
    private int _maxLogEntries = 1000;

    public event NotifyCollectionChangedEventHandler? CollectionChanged;

    /// <summary>
    /// Lowering the cap drops the surplus oldest entries at once.
    /// </summary>
    public int MaxLogEntries
    {
        get => _maxLogEntries;
        set
        {
            if (value <= 0) throw new ArgumentOutOfRangeException(nameof(value));

            lock (_entries)
            {
                _maxLogEntries = value;
                Trim();
            }
        }
    }

    public int Count
    {
        get
        {
            lock (_entries)
                return _entries.Count;
        }
    }

    public LogEntry this[int index]
    {
        get
        {
            lock (_entries)
                return _entries[index];
        }
    }

    public void Clear()
    {
        lock (_entries)
        {
            _entries.Clear();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    internal void Add(LogEntry entry)
    {
        lock (_entries)
        {
            _entries.Add(entry);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, entry, _entries.Count - 1));
            Trim();
        }
    }

    /// <summary>
    /// Enumerates a copy, so entries logged meanwhile do not disturb the enumeration.
    /// </summary>
    public IEnumerator<LogEntry> GetEnumerator()
    {
        LogEntry[] copy;
        lock (_entries)
            copy = _entries.ToArray();
        return ((IEnumerable<LogEntry>)copy).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    private void Trim()
    {
        while (_entries.Count > _maxLogEntries)
        {
            LogEntry oldest = _entries[0];
            _entries.RemoveAt(0);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldest, 0));
        }
    }
}
