// Stand-in for Mirror.SyncList<T> / SyncHashSet<T> (Mirror): plain collections whose change callbacks fire at once, as on the host.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mirror
{
    /// <summary>
    /// This stub has only Add, RemoveAt, an indexer and FindIndex, while Mirror's SyncList also has
    /// Insert, Remove, Clear and more.
    /// </summary>
    public class SyncList<T> : IEnumerable<T>
    {
        readonly List<T> items = new List<T>();

        public Action<int> OnAdd;               // index
        public Action<int, T> OnSet;            // index, old item
        public Action<int, T> OnRemove;         // index, removed item

        public int Count => items.Count;

        public T this[int index]
        {
            get => items[index];
            set
            {
                var old = items[index];
                if (EqualityComparer<T>.Default.Equals(old, value)) return;
                items[index] = value;
                OnSet?.Invoke(index, old);
            }
        }

        public void Add(T item)
        {
            items.Add(item);
            OnAdd?.Invoke(items.Count - 1);
        }

        public void RemoveAt(int index)
        {
            var old = items[index];
            items.RemoveAt(index);
            OnRemove?.Invoke(index, old);
        }

        public int FindIndex(Predicate<T> match) => items.FindIndex(match);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class SyncHashSet<T>
    {
        readonly HashSet<T> items = new HashSet<T>();

        public Action<T> OnAdd;

        public bool Add(T item)
        {
            if (!items.Add(item)) return false;
            OnAdd?.Invoke(item);
            return true;
        }

        public bool Contains(T item) => items.Contains(item);
        public HashSet<T>.Enumerator GetEnumerator() => items.GetEnumerator();
    }
}
