/*
 * Copy-on-write list: each change builds a new List from the current one, swaps the field, then
 * raises one CollectionChanged event. Handlers therefore always see the change already applied.
 */
using System.Collections;
using System.Collections.Specialized;

namespace DynamicData.Binding;

/// <summary>
/// A list held as an immutable snapshot: every change swaps in a new snapshot and raises
/// CollectionChanged, so an enumeration always walks one consistent snapshot.
/// </summary>
public class ObservableImmutableCollection<T> : IReadOnlyList<T>, INotifyCollectionChanged
{
    /// <summary>
    /// A published list is never changed again, so an enumerator taken earlier keeps walking the
    /// old list.
    /// </summary>
    private List<T> items = new List<T>();

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    public int Count => items.Count;

    public T this[int index]
    {
        get => items[index];
        set
        {
            // Reading the old value first makes an out-of-range index throw before any copy or
            // event.
            var old = items[index];
            items = new List<T>(items) { [index] = value };
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, old, index));
        }
    }

    public void Add(T item)
    {
        // Appending is inserting at Count, so a list of three raises an Add event with index 3.
        Insert(items.Count, item);
    }

    public void Insert(int index, T item)
    {
        var next = new List<T>(items);
        next.Insert(index, item);
        items = next;
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
    }

    public void RemoveAt(int index)
    {
        var old = items[index];
        var next = new List<T>(items);
        next.RemoveAt(index);
        items = next;
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, old, index));
    }

    public void Clear()
    {
        items = new List<T>();
        // Raised even when the list was already empty; Reset carries no old items.
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
