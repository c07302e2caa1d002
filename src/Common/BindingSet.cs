using System.Collections;
using System.Collections.Generic;

namespace Solvorio.Common
{
    /// <summary>
    /// The set that document item lists are held in; NHibernate loads it through BindingSetType.
    /// </summary>
    public class BindingSet<T> : ISet<T>
    {
        private readonly HashSet<T> items = new HashSet<T>();

        public int Count { get { return items.Count; } }
        public bool IsReadOnly { get { return false; } }
        public bool Add(T item) { return items.Add(item); }
        void ICollection<T>.Add(T item) { items.Add(item); }
        public void Clear() { items.Clear(); }
        public bool Contains(T item) { return items.Contains(item); }
        public void CopyTo(T[] array, int arrayIndex) { items.CopyTo(array, arrayIndex); }
        public bool Remove(T item) { return items.Remove(item); }
        public void ExceptWith(IEnumerable<T> other) { items.ExceptWith(other); }
        public void IntersectWith(IEnumerable<T> other) { items.IntersectWith(other); }
        public bool IsProperSubsetOf(IEnumerable<T> other) { return items.IsProperSubsetOf(other); }
        public bool IsProperSupersetOf(IEnumerable<T> other) { return items.IsProperSupersetOf(other); }
        public bool IsSubsetOf(IEnumerable<T> other) { return items.IsSubsetOf(other); }
        public bool IsSupersetOf(IEnumerable<T> other) { return items.IsSupersetOf(other); }
        public bool Overlaps(IEnumerable<T> other) { return items.Overlaps(other); }
        public bool SetEquals(IEnumerable<T> other) { return items.SetEquals(other); }
        public void SymmetricExceptWith(IEnumerable<T> other) { items.SymmetricExceptWith(other); }
        public void UnionWith(IEnumerable<T> other) { items.UnionWith(other); }
        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }
}
