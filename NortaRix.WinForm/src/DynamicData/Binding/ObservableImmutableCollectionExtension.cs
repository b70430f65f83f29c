/*
 * Turns the change notifications of an ObservableImmutableCollection into a DynamicData change-set
 * stream. Each subscription seeds its own ChangeAwareList from the source's current items and
 * emits that snapshot first. It then folds every CollectionChanged event into the list through
 * ApplyChange and emits the changes captured after each event. ApplyChange replays events by the
 * indices they carry, so the list stays correct only while it mirrors the source in step.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;

namespace DynamicData.Binding;

/// <summary>
/// 不可变可观察集合的变更集扩展
/// </summary>
public static class ObservableImmutableCollectionExtension
{
    /// <summary>
    /// 将集合的变更转换为变更集流
    /// </summary>
    /// <param name="source">源集合</param>
    public static IObservable<IChangeSet<T>> ToObservableChangeSet<T>(this ObservableImmutableCollection<T> source)
    {
        if (source == null)
        {
            throw new ArgumentNullException(nameof(source));
        }

        return Observable.Create<IChangeSet<T>>(observer =>
        {
            // The list is created inside Create, so every subscriber keeps separate state.
            ChangeAwareList<T> data = new ChangeAwareList<T>(source);
            // An empty source sends no initial change set; the first emission waits for the first
            // event.
            if (data.Count > 0)
            {
                observer.OnNext(data.CaptureChanges());
            }

            // Scan threads the same list instance through every event, and Select emits what was
            // recorded since the previous capture.
            return source.ObserveCollectionChanges()
                .Scan(data, (list, args) => ApplyChange(list, args.EventArgs, source))
                .Select(list => list.CaptureChanges())
                .SubscribeSafe(observer);
        });
    }

    private static ChangeAwareList<T> ApplyChange<T>(ChangeAwareList<T> list, NotifyCollectionChangedEventArgs change, ObservableImmutableCollection<T> source)
    {
        switch (change.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (change.NewItems != null)
                {
                    // Multiple items go through InsertRange at NewStartingIndex; for example, two
                    // items added at index 3 land at 3 and 4.
                    if (change.NewItems.Count == 1 && change.NewItems[0] is T item)
                    {
                        list.Insert(change.NewStartingIndex, item);
                    }
                    else
                    {
                        list.InsertRange(change.NewItems.Cast<T>(), change.NewStartingIndex);
                    }
                }

                break;
            case NotifyCollectionChangedAction.Remove:
                if (change.OldItems != null)
                {
                    // Removal is by index only; OldStartingIndex 2 with three old items drops
                    // indices 2 to 4 without comparing values.
                    if (change.OldItems.Count == 1)
                    {
                        list.RemoveAt(change.OldStartingIndex);
                    }
                    else
                    {
                        list.RemoveRange(change.OldStartingIndex, change.OldItems.Count);
                    }
                }

                break;
            case NotifyCollectionChangedAction.Replace:
                // Only the first new item is applied.
                if (change.NewItems != null && change.NewItems[0] is T replacement)
                {
                    list[change.NewStartingIndex] = replacement;
                }

                break;
            case NotifyCollectionChangedAction.Reset:
                // Reset rebuilds from the source's current contents, because the event carries no
                // items.
                list.Clear();
                list.AddRange(source);
                break;
            case NotifyCollectionChangedAction.Move:
                list.Move(change.OldStartingIndex, change.NewStartingIndex);
                break;
        }

        return list;
    }
}
