using System.Collections.Specialized;

namespace Ixmeno.Gui.Components.DataBinding;

/// <summary>
/// Keeps a list of widgets in step with a list of data: one widget per item, in the same order,
/// made by the creator. With an updater, a replaced item, or an item after a reset, updates the
/// widget already there instead of making a new one. Disposing stops the following.
/// </summary>
public class DataBinder<TWidget, TData> : IDisposable where TWidget : class
{
    public delegate TWidget WidgetCreator(TData data);
    public delegate void WidgetUpdater(TWidget widget, TData data);

    readonly IList<TWidget> _target;
    readonly IDataSource<TData>? _dataSource;
    readonly WidgetCreator _widgetCreator;
    readonly WidgetUpdater? _widgetUpdater;

    /// <summary>
    /// Fills the target from the data source and follows its changes.
    /// </summary>
    public DataBinder(IList<TWidget> target, IDataSource<TData> dataSource, WidgetCreator widgetCreator, WidgetUpdater? widgetUpdater = null)
        : this(target, widgetCreator, widgetUpdater)
    {
        if(dataSource == null)
            throw new ArgumentNullException(nameof(dataSource));
        _dataSource = dataSource;
        Fill(dataSource);
        _dataSource.CollectionChanged += OnCollectionChanged;
    }

    /// <summary>
    /// Fills the target once from a list that does not report changes.
    /// </summary>
    public DataBinder(IList<TWidget> target, IList<TData> staticList, WidgetCreator widgetCreator, WidgetUpdater? widgetUpdater = null)
        : this(target, widgetCreator, widgetUpdater)
    {
        if(staticList == null)
            throw new ArgumentNullException(nameof(staticList));
        Fill(staticList);
    }

    DataBinder(IList<TWidget> target, WidgetCreator widgetCreator, WidgetUpdater? widgetUpdater)
    {
        if(target == null)
            throw new ArgumentNullException(nameof(target));
        if(widgetCreator == null)
            throw new ArgumentNullException(nameof(widgetCreator));
        _target = target;
        _widgetCreator = widgetCreator;
        _widgetUpdater = widgetUpdater;
    }

    public void Dispose()
    {
        if(_dataSource != null)
            _dataSource.CollectionChanged -= OnCollectionChanged;
    }

    void Fill(IEnumerable<TData> items)
    {
        _target.Clear();
        foreach(TData item in items)
            _target.Add(_widgetCreator(item));
    }

    void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch(e.Action)
        {
            case NotifyCollectionChangedAction.Add when e.NewItems != null:
            {
                int index = e.NewStartingIndex < 0 ? _target.Count : e.NewStartingIndex;
                foreach(object? item in e.NewItems)
                    _target.Insert(index++, _widgetCreator((TData)item!));
                break;
            }
            case NotifyCollectionChangedAction.Remove when e.OldItems != null && e.OldStartingIndex >= 0:
                for(int i = 0; i < e.OldItems.Count; i++)
                    _target.RemoveAt(e.OldStartingIndex);
                break;
            case NotifyCollectionChangedAction.Replace when e.NewItems != null && e.NewStartingIndex >= 0:
                for(int i = 0; i < e.NewItems.Count; i++)
                    SetItem(e.NewStartingIndex + i, (TData)e.NewItems[i]!);
                break;
            case NotifyCollectionChangedAction.Move when e.OldItems != null && e.OldStartingIndex >= 0 && e.NewStartingIndex >= 0:
            {
                var moved = new List<TWidget>();
                for(int i = 0; i < e.OldItems.Count; i++)
                {
                    moved.Add(_target[e.OldStartingIndex]);
                    _target.RemoveAt(e.OldStartingIndex);
                }
                for(int i = 0; i < moved.Count; i++)
                    _target.Insert(e.NewStartingIndex + i, moved[i]);
                break;
            }
            default:
                // A reset, or a change that does not say where it happened: the widgets are
                // matched to the source again from the start.
                Resync();
                break;
        }
    }

    void SetItem(int index, TData item)
    {
        if(_widgetUpdater != null)
            _widgetUpdater(_target[index], item);
        else
            _target[index] = _widgetCreator(item);
    }

    void Resync()
    {
        int index = 0;
        foreach(TData item in _dataSource!)
        {
            if(index < _target.Count)
                SetItem(index, item);
            else
                _target.Add(_widgetCreator(item));
            index++;
        }
        while(_target.Count > index)
            _target.RemoveAt(_target.Count - 1);
    }
}
