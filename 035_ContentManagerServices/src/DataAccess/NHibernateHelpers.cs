/*
 * Helpers that adjust NHibernate's view of entity graphs around merges, strip lazy-loading
 * proxies, run named queries and log dirty or session-held entities. Most of them work the same
 * way: they get the unproxied entity type, ask the session factory for its class metadata, and
 * then walk the mapped properties in order, treating collection properties and entity references
 * differently. PrepareCollectionsForMerge and UnproxyObjectTree recurse through entity references
 * and pass a set of visited UniqueIds down the calls so that shared or cyclic references to
 * ExternallyReferencedLevel objects are handled once. ClearCollectionDirtyStateAfterMerge does the
 * opposite of PrepareCollectionsForMerge: it clears the dirty flag on collections instead of
 * setting it. It must be called after a merge, with the merged copy and the detached object the
 * user supplied.
 */
using ContentManager.DataModel;
using ZALVATRO.CmCpWebShared;
using NHibernate;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Principal;
using System.Security.AccessControl;

namespace ContentManager.Services.DataAccess
{
    /// <summary>
    /// Stateless static helpers. Every method takes the session or session factory it needs as an
    /// argument, so nothing is shared between calls except what the caller passes in.
    /// </summary>
    public static class NHibernateHelpers
    {
        /// <summary>
        /// When merging NH is trying to re-associate DB collections with
        /// the merged object. This leads to messages like
        /// "A collection with cascade="all-delete-orphan" was no longer
        /// referenced by the owning entity instance:
        /// [DataModel.Channel.Playlists#e9c989c6-c9fd-4cf6-b65a-68d35683b09d]"
        /// 
        /// What to do instead, and this is what we do here, is iterate over the collections
        /// in the user supplied (detached) object and clear its dirty status. NH can then
        /// proceed with the merge using the target object (which has yet to be configured)
        /// which we want to be updated by the merge.
        /// </summary>
        public static void ClearCollectionDirtyStateAfterMerge(ExternallyReferencedLevel mergedObject, ExternallyReferencedLevel userObject, ISessionFactory sessionFactory)
        {
            // Precondition: both objects must be the same persistent item, so a mismatch fails
            // before any collection is touched.
            if(mergedObject.UniqueId != userObject.UniqueId)
            {
                throw new ArgumentException("UniqueId property should match for mergedObject and userObject parameters.");
            }

            //
            // Create a hash lookup to map guid-based identity to objects.
            //
            Dictionary<Guid, ExternallyReferencedLevel> identityMap = new Dictionary<Guid, ExternallyReferencedLevel>
            {
                [userObject.UniqueId] = userObject
            };

            // First pass: index the user's object and every ExternallyReferencedLevel reachable
            // from it by UniqueId, so that each item in the merged graph can find its detached
            // counterpart in the second pass.
            userObject.IterateDependentPersistentItems(
                delegate(ILevel level, out bool keepGoing)
                {
                    if (level is ExternallyReferencedLevel)
                    {
                        // The indexer assignment means that if the same UniqueId is reached twice,
                        // the later instance replaces the earlier one and no duplicate-key
                        // exception is thrown.
                        identityMap[level.UniqueId] = (ExternallyReferencedLevel)level;
                    }

                    keepGoing = true;
                });

            // Second pass: walk the merged graph and clear collection dirtiness only on items
            // whose user-side counterpart is unmodified. Items with no counterpart, and dirty
            // items, keep their collection state.
            mergedObject.IterateDependentPersistentItems(
                delegate(ILevel item, out bool keepGoing)
                {
                    ExternallyReferencedLevel current;
                    // IsDirty is checked on the user's detached copy (current), not on the merged
                    // item, because the client's object is what says whether anything actually
                    // changed.
                    if ((item is ExternallyReferencedLevel) && identityMap.TryGetValue(item.UniqueId, out current) && !IsDirty(current))
                    {
                        ClearCollectionDirtyState((ExternallyReferencedLevel)item, sessionFactory);
                    }
                    keepGoing = true;
                });
        }

        /// <summary>
        /// Returns the mapped class for an NHibernate proxy and the runtime type for anything else.
        /// </summary>
        public static Type GetTypeRegardlessOfProxy(object o)
        {
            Type t = o.GetType();
            if (IsNHibernateProxy(o))
            {
                // This steps up exactly one level of inheritance, from the proxy class to its
                // immediate base type. GetUnproxiedType asks the lazy initializer instead.
                t = t.BaseType;
            }
            return t;
        }

        /// <summary>
        /// Walks every level under root and logs the dirty properties of each BaseLevel. It only
        /// logs and changes no state.
        /// </summary>
        public static void LogDirtyDescendents(ISession session, BaseLevel root)
        {
            root.IterateLevels(
                delegate(ILevel item, out bool keepGoing)
                {
                    BaseLevel bl = item as BaseLevel;
                    // Levels that are not BaseLevel are skipped because LogDirtyProperties reads
                    // UniqueId and Name from BaseLevel.
                    if(bl != null)
                    {
                        LogDirtyProperties(session, bl);
                    }
                    keepGoing = true;
                });
        }

        public static bool IsNHibernateProxy(object o)
        {
            return o is NHibernate.Proxy.INHibernateProxy;
        }

        public static IList<T> ListFromNamedQueryWithGuidParam<T>(string query, string paramName, Guid paramValue, ISession session)
        {
            // The named query must be defined in the mappings and must declare a parameter called
            // paramName. SetGuid binds the value with NHibernate's Guid type.
            IQuery q = session.GetNamedQuery(query).SetGuid(paramName, paramValue);
            return q.List<T>();
        }

        public static IList<T> ListFromNamedQuery<T>(string query, ISession session)
        {
            IQuery q = session.GetNamedQuery(query);
            return q.List<T>();
        }

        /// <summary>
        /// Marks every NHibernate persistent collection on the object, and on the entities it
        /// references, as dirty. A following merge then treats those collections as changed.
        /// Recursion follows only entity-typed properties; the elements inside collections are not
        /// visited.
        /// </summary>
        public static void PrepareCollectionsForMerge<T>(T persistentObject, ISessionFactory sessionFactory, ISet<Guid> processedGuids = null)
        {
            // A null set marks the top-level call. The recursive calls share this one set so that
            // the visited ids span the whole graph.
            if (processedGuids == null)
            {
                processedGuids = new HashSet<Guid>();
            }

            BaseLevel bl = persistentObject as BaseLevel;
            ExternallyReferencedLevel erl = persistentObject as ExternallyReferencedLevel;
            // Objects that are not ExternallyReferencedLevel have no UniqueId to track, so they
            // are processed on every visit. An ExternallyReferencedLevel is processed only the
            // first time its UniqueId is seen.
            if (erl != null && !processedGuids.Contains(erl.UniqueId) || erl == null)
            {
                if (erl != null)
                {
                    // The id is recorded before the properties are walked, so a reference back to
                    // this object further down the graph stops immediately.
                    processedGuids.Add(erl.UniqueId);
                }
                Type type = GetUnproxiedType(persistentObject);
                var metaData = sessionFactory.GetClassMetadata(type);
                // PropertyTypes and PropertyNames are parallel arrays from the mapping metadata,
                // so index i names the type and the property of the same mapped property.
                for (int i = 0; i < metaData.PropertyTypes.Length; ++i)
                {
                    var propType = metaData.PropertyTypes[i];
                    var propName = metaData.PropertyNames[i];
                    var propInfo = type.GetProperty(propName);
                    if (propType.IsCollectionType)
                    {
                        // Values that are not IPersistentCollection, for example a plain list on a
                        // transient object, are ignored by SetCollectionDirty.
                        SetCollectionDirty(propInfo.GetValue(persistentObject, null), bl);
                    }
                    else if (propType.IsEntityType)
                    {
                        var entity = propInfo.GetValue(persistentObject, null);
                        if (entity != null)
                        {
                            PrepareCollectionsForMerge(entity, sessionFactory, processedGuids);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the real implementation behind a proxy and replaces proxied entity references on
        /// it with their implementations, recursing into referenced entities and collection items.
        /// The graph is changed in place; the return value is only the unproxied root.
        /// </summary>
        public static T UnproxyObjectTree<T>(T persistentObject, ISessionFactory sessionFactory, ISet<Guid> processedGuids = null)
        {
            var type = GetUnproxiedType(persistentObject);
            var metaData = sessionFactory.GetClassMetadata(type);
            // Unproxy calls GetImplementation, which loads a proxy that has not been initialized
            // yet. That needs the proxy's session to still be usable.
            T unproxiedObject = Unproxy(persistentObject);
            if (processedGuids == null)
            {
                processedGuids = new HashSet<Guid>();
            }

            // A type with no mapping metadata is returned as it is, after unproxying, with no
            // property walk.
            if (metaData != null)
            {
                for (int i = 0; i < metaData.PropertyTypes.Length; ++i)
                {
                    var propType = metaData.PropertyTypes[i];
                    var propName = metaData.PropertyNames[i];
                    if (propType.IsCollectionType)
                    {
                        var collection = metaData.GetPropertyValue(unproxiedObject, propName) as IEnumerable;
                        if (collection != null)
                        {
                            // Each item is recursed into so that its own entity properties get
                            // unproxied. The collection itself keeps the element references it
                            // already holds, because the return value is discarded here.
                            foreach (var item in collection)
                            {
                                if (item != null)
                                {
                                    UnproxyObjectTree(item, sessionFactory, processedGuids);
                                }
                            }
                        }
                    }
                    else if (propType.IsEntityType)
                    {
                        var obj = metaData.GetPropertyValue(unproxiedObject, propName);
                        if (obj != null)
                        {
                            var erl = obj as ExternallyReferencedLevel;
                            if (erl != null)
                            {
                                // An entity already visited is skipped, and its property keeps its
                                // current reference. Only entity-typed ExternallyReferencedLevel
                                // values are recorded, not the root or collection items.
                                if (processedGuids.Contains(erl.UniqueId))
                                {
                                    continue;
                                }
                                processedGuids.Add(erl.UniqueId);
                            }
                            var unproxiedEntity = UnproxyObjectTree(obj, sessionFactory, processedGuids);
                            // The property is written through the mapping metadata so that the
                            // parent now points at the implementation and not at the proxy.
                            metaData.SetPropertyValue(unproxiedObject, propName, unproxiedEntity);
                        }
                    }
                }
            }
            return unproxiedObject;
        }

        public static void LogSessionItems(ISession session, string description)
        {
            // The debug check guards the whole loop, so the session's entity map is not walked
            // unless debug output would be written.
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug(description);
                foreach (KeyValuePair<NHibernate.Engine.EntityKey, object> item in session.GetSessionImplementation().PersistenceContext.EntitiesByKey)
                {
                    Logging.Logger.DebugFormat("Session contains {0}, key={1}, type={2}", item.Value, item.Key.Identifier, item.Value.GetType().Name);
                }
            }
        }

        /// <summary>
        /// Calls ClearDirty on every persistent collection property of the entity. Entity
        /// references are not followed, because ClearCollectionDirtyStateAfterMerge already visits
        /// each level itself.
        /// </summary>
        static void ClearCollectionDirtyState(ExternallyReferencedLevel persistentObject, ISessionFactory sessionFactory)
        {
            Type type = GetUnproxiedType(persistentObject);
            var metaData = sessionFactory.GetClassMetadata(type);
            for(int i = 0; i < metaData.PropertyTypes.Length; ++i)
            {
                var propType = metaData.PropertyTypes[i];
                var propName = metaData.PropertyNames[i];
                var propInfo = type.GetProperty(propName);
                if (propType.IsCollectionType)
                {
                    SetCollectionNotDirty(propInfo.GetValue(persistentObject, null), persistentObject);
                }
            }
        }

        /// <summary>
        /// For a proxy, PersistentClass gives the mapped entity class without loading the proxy,
        /// which is what GetClassMetadata needs. Any other object reports its own runtime type.
        /// </summary>
        static Type GetUnproxiedType<T>(T persistentObject)
        {
            var type = persistentObject.GetType();
            var proxy = persistentObject as NHibernate.Proxy.INHibernateProxy;
            if (proxy != null)
            {
                type = proxy.HibernateLazyInitializer.PersistentClass;
            }
            return type;
        }

        static bool IsDirty(ExternallyReferencedLevel level)
        {
            var dirty = level.IsDirtyNonRecursive;

            // Hack alert! On the Tracks web site, there is a requirement
            // to update the parent channel's AdditionalNamespaces property
            // as a result of any track updates. But this has turned
            // out to be a problem because even if the client supplied
            // object for the track is not dirty, saving causes NHibernate
            // to try to save the channel since NH utilizes a strategy of
            // persistence by reachability. But it should not save the
            // channel since it is unmodified as far as the client is concerned.
            // The hack is used to check the channel dirty properties if context
            // requires it - e.g. if the playlist is attached to a channel, which
            // will be the case only in Tracks scenarios.

            var playlist = level as Playlist;

            // Example: a playlist that is clean itself but whose parent Channel has a changed
            // property counts as dirty, so its merged collections keep their dirty state.
            if ((playlist != null) && (playlist.Parent is Channel))
            {
                dirty = dirty || ((Channel)playlist.Parent).IsDirtyNonRecursive;
            }

            return dirty;
        }

        static void LogDirtyProperties(ISession session, object entity)
        {
            // GuessClass resolves a proxy to its entity class, so the persister lookup by class
            // name works for proxies and plain entities alike.
            string className = NHibernate.Proxy.NHibernateProxyHelper.GuessClass(entity).FullName;
            var si = session.GetSessionImplementation();
            var persister = si.Factory.GetEntityPersister(className);
            // The session's entry holds LoadedState, the snapshot taken when the entity was
            // loaded, which is what the current values are compared against.
            NHibernate.Engine.EntityEntry oldEntry = si.PersistenceContext.GetEntry(entity);

            // check to see if it is a proxy, as GetEntry will not work (for some reason) with a proxy instance
            if (oldEntry == null && entity is NHibernate.Proxy.INHibernateProxy)
            {
                NHibernate.Proxy.INHibernateProxy proxy = entity as NHibernate.Proxy.INHibernateProxy;
                // The persistence context resolves the proxy to its implementation, which is the
                // instance the session tracks in its entries.
                object unproxiedInstance = si.PersistenceContext.Unproxy(proxy);
                oldEntry = si.PersistenceContext.GetEntry(unproxiedInstance);
            }
            if (oldEntry == null)
            {
                // Checking old versus new state would be useless owing to GetEntry failing above.
                Logging.Logger.Info(string.Format("Unable to get entry from session for {0}", entity));
                return;
            }

            var oldState = oldEntry.LoadedState;
            var newState = persister.GetPropertyValues(entity);
            // FindDirty compares the current and loaded values per property and returns the
            // indexes of changed properties, or null when none changed.
            var dirtyProps = persister.FindDirty(newState, oldState, entity, si);
            if (dirtyProps != null)
            {
                var bl = entity as BaseLevel;
                // Only BaseLevel entities are logged, because the message reads UniqueId and Name.
                if (bl != null)
                {
                    Logging.Logger.Info(string.Format("Dirty descendent entity found id={0}, name={1}, type={2}", bl.UniqueId, bl.Name, bl.GetType().Name));
                    for (int i = 0; i < dirtyProps.Length; ++i)
                    {
                        var dp = dirtyProps[i];
                        // dp indexes the persister's PropertyNames and both state arrays in the
                        // same order, so each line pairs a property name with its old and new
                        // values.
                        Logging.Logger.Info(string.Format("Dirty property name is {0} oldvalue={1} newvalue={2}", persister.PropertyNames[dp], oldState[dp], newState[dp]));
                    }
                }
            }
        }

        static void SetCollectionDirty(object collection, BaseLevel persistentObject)
        {
            var nhibernateCollection = collection as NHibernate.Collection.IPersistentCollection;
            if (nhibernateCollection != null)
            {
                Logging.Logger.DebugFormat("SetCollectionDirty: {0} for '{1}'", nhibernateCollection.Role, persistentObject);
                // Dirty() makes NHibernate treat the collection as modified when it next processes
                // it.
                nhibernateCollection.Dirty();
            }
        }

        static void SetCollectionNotDirty(object collection, BaseLevel persistentObject)
        {
            var nhibernateCollection = collection as NHibernate.Collection.IPersistentCollection;
            if (nhibernateCollection != null)
            {
                Logging.Logger.DebugFormat("SetCollectionNotDirty: {0} for '{1}'", nhibernateCollection.Role, persistentObject);
                // ClearDirty() makes NHibernate treat the collection as unchanged, so it is
                // skipped when changes are worked out.
                nhibernateCollection.ClearDirty();
            }
        }

        /// <summary>
        /// Returns the object unchanged unless it is an NHibernate proxy, in which case it returns
        /// the implementation behind it.
        /// </summary>
        static T Unproxy<T>(T persistentObject)
        {
            T unproxiedObject = persistentObject;
            var proxy = persistentObject as NHibernate.Proxy.INHibernateProxy;
            if (proxy != null)
            {
                unproxiedObject = (T)proxy.HibernateLazyInitializer.GetImplementation();
            }
            return unproxiedObject;
        }

    }
}
