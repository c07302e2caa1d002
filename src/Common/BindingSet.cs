/*
 * A mapped-set implementation that passes every member to a private HashSet<T>. BindingSetType
 * creates it when NHibernate needs a new, empty collection for a document's item list.
 */
using System.Collections;
using System.Collections.Generic;

namespace Solvorio.Common
{
    /// <summary>
    /// The set that document item lists are held in; NHibernate loads it through BindingSetType.
    /// </summary>
    public class BindingSet<T> : ISet<T>
    {
        /// <summary>
        /// This uses the default comparer, so duplicates are judged by the items' own Equals and
        /// GetHashCode.
        /// </summary>
        private readonly HashSet<T> items = new HashSet<T>();

        public int Count { get { return items.Count; } }
        public bool IsReadOnly { get { return false; } }
        /// <summary>
        /// Returns false and leaves the set unchanged when an equal item is already present.
        /// </summary>
        public bool Add(T xItem) { return items.Add(xItem); }
        /// <summary>
        /// The ICollection form drops that result, so a duplicate added through it is ignored
        /// silently.
        /// </summary>
        void ICollection<T>.Add(T xItem) { items.Add(xItem); }
        public void Clear() { items.Clear(); }
        public bool Contains(T xItem) { return items.Contains(xItem); }
        public void CopyTo(T[] xArray, int xArrayIndex) { items.CopyTo(xArray, xArrayIndex); }
        public bool Remove(T xItem) { return items.Remove(xItem); }
        public void ExceptWith(IEnumerable<T> xOther) { items.ExceptWith(xOther); }
        public void IntersectWith(IEnumerable<T> xOther) { items.IntersectWith(xOther); }
        public bool IsProperSubsetOf(IEnumerable<T> xOther) { return items.IsProperSubsetOf(xOther); }
        public bool IsProperSupersetOf(IEnumerable<T> xOther) { return items.IsProperSupersetOf(xOther); }
        public bool IsSubsetOf(IEnumerable<T> xOther) { return items.IsSubsetOf(xOther); }
        public bool IsSupersetOf(IEnumerable<T> xOther) { return items.IsSupersetOf(xOther); }
        public bool Overlaps(IEnumerable<T> xOther) { return items.Overlaps(xOther); }
        public bool SetEquals(IEnumerable<T> xOther) { return items.SetEquals(xOther); }
        public void SymmetricExceptWith(IEnumerable<T> xOther) { items.SymmetricExceptWith(xOther); }
        public void UnionWith(IEnumerable<T> xOther) { items.UnionWith(xOther); }
        /// <summary>
        /// Enumeration follows HashSet order, which is not guaranteed to be insertion order.
        /// </summary>
        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }
}
