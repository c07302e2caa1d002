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
        public IPersistentCollection Instantiate(ISessionImplementor session, ICollectionPersister persister)
        {
            return new PersistentGenericSet<T>(session);
        }

        public IPersistentCollection Wrap(ISessionImplementor session, object collection)
        {
            return new PersistentGenericSet<T>(session, (ISet<T>)collection);
        }

        public IEnumerable GetElements(object collection)
        {
            return (IEnumerable)collection;
        }

        public bool Contains(object collection, object entity)
        {
            return ((ISet<T>)collection).Contains((T)entity);
        }

        public object IndexOf(object collection, object entity)
        {
            return null;
        }

        public object ReplaceElements(object original, object target, ICollectionPersister persister, object owner, IDictionary copyCache, ISessionImplementor session)
        {
            ISet<T> result = (ISet<T>)target;
            result.Clear();
            foreach (T item in (IEnumerable)original) result.Add(item);
            return result;
        }

        public object Instantiate(int anticipatedSize)
        {
            return new BindingSet<T>();
        }
    }
}
