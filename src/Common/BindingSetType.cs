/*
 * Tells NHibernate how to build and fill sets of T. Instantiate(int) gives an empty BindingSet for
 * a new collection, while the session-aware Instantiate and Wrap give PersistentGenericSet
 * wrappers that NHibernate tracks.
 */
using System.Collections;
using System.Collections.Generic;
using NHibernate.Collection;
using NHibernate.Collection.Generic;
using NHibernate.Engine;
using NHibernate.Persister.Collection;
using NHibernate.UserTypes;

namespace Solvorio.Common
{
    /// <summary>
    /// NHibernate collection type of a mapped set whose new instances are BindingSet&lt;T&gt;.
    /// </summary>
    public class BindingSetType<T> : IUserCollectionType
    {
        public IPersistentCollection Instantiate(ISessionImplementor xSession, ICollectionPersister xPersister)
        {
            // This collection starts without data; NHibernate fills it when it loads the owner's
            // set.
            return new PersistentGenericSet<T>(xSession);
        }

        public IPersistentCollection Wrap(ISessionImplementor xSession, object xCollection)
        {
            // The cast requires the owner's collection to implement ISet<T>; anything else throws
            // InvalidCastException.
            return new PersistentGenericSet<T>(xSession, (ISet<T>)xCollection);
        }

        public IEnumerable GetElements(object xCollection)
        {
            return (IEnumerable)xCollection;
        }

        public bool Contains(object xCollection, object xEntity)
        {
            return ((ISet<T>)xCollection).Contains((T)xEntity);
        }

        public object IndexOf(object xCollection, object xEntity)
        {
            // A set has no positions, so no index is reported.
            return null;
        }

        public object ReplaceElements(object xOriginal, object xTarget, ICollectionPersister xPersister, object xOwner, IDictionary xCopyCache, ISessionImplementor xSession)
        {
            ISet<T> result = (ISet<T>)xTarget;
            // Clearing first leaves the target holding exactly the original's elements, while
            // keeping the target's own set instance.
            result.Clear();
            foreach (T item in (IEnumerable)xOriginal) result.Add(item);
            return result;
        }

        public object Instantiate(int xAnticipatedSize)
        {
            return new BindingSet<T>();
        }
    }
}
