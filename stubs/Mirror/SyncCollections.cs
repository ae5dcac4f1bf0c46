// Stand-in for Mirror.SyncList<T> / SyncHashSet<T> (Mirror): plain collections whose change callbacks fire at once, as on the host.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mirror
{
    public class SyncList<T> : IList<T>, IReadOnlyList<T>
    {
        readonly List<T> items = new List<T>();

        public Action<int> OnAdd;               // index
        public Action<int, T> OnSet;            // index, old item
        public Action<int, T> OnRemove;         // index, removed item

        public int Count => items.Count;
        public bool IsReadOnly => false;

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

        public void Add(T item) => Insert(items.Count, item);

        // An insert is announced like an add at that index.
        public void Insert(int index, T item)
        {
            items.Insert(index, item);
            OnAdd?.Invoke(index);
        }

        public void RemoveAt(int index)
        {
            var old = items[index];
            items.RemoveAt(index);
            OnRemove?.Invoke(index, old);
        }

        public bool Remove(T item)
        {
            int i = items.IndexOf(item);
            if (i < 0) return false;
            RemoveAt(i);
            return true;
        }

        // Announced as one removal per item, last first.
        public void Clear()
        {
            for (int i = items.Count - 1; i >= 0; i--) RemoveAt(i);
        }

        public int FindIndex(Predicate<T> match) => items.FindIndex(match);
        public int IndexOf(T item) => items.IndexOf(item);
        public bool Contains(T item) => items.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
        public List<T>.Enumerator GetEnumerator() => items.GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class SyncHashSet<T> : IEnumerable<T>
    {
        readonly HashSet<T> items = new HashSet<T>();

        public Action<T> OnAdd;
        public Action<T> OnRemove;

        public int Count => items.Count;

        public bool Add(T item)
        {
            if (!items.Add(item)) return false;
            OnAdd?.Invoke(item);
            return true;
        }

        public bool Remove(T item)
        {
            if (!items.Remove(item)) return false;
            OnRemove?.Invoke(item);
            return true;
        }

        public bool Contains(T item) => items.Contains(item);
        public HashSet<T>.Enumerator GetEnumerator() => items.GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
