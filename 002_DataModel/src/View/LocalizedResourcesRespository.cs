/*
 * Caches one LocalizedResources per combination of views factory, culture and the caller's current
 * synchronization context, holding each through a weak reference so an unused instance can be
 * collected and rebuilt on the next request. GetLocalizedResources builds the key and, under one
 * static lock, returns the live cached instance, refills a dead weak reference, or adds a new
 * entry. The first entry added for a factory subscribes to its Disposed event, and the handler
 * later drops every entry for that factory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Fdi.Ui.View
{
    /// <summary>
    /// Maitains actives instances of LocalizedResources. Resources of lanuage will be created only once
    /// for each culture info and synchronization context.At the moment the lanugage change, another
    /// culture info will be in use and the other resources will be created.When an instance of ViewsFactory
    /// is destroyed, all dependent items are removed as well.
    /// </summary>
    public static class LocalizedResourcesRespository
    {
        private class RepositoryKey
        {
            private readonly ViewsFactory _viewFactory;
            private readonly CultureInfo _cultureInfo;
            private readonly SynchronizationContext _synchrozationContext;

            public RepositoryKey(
              ViewsFactory viewFactory,            
              CultureInfo cultureInfo,
              SynchronizationContext synchronizationContext)
            {
                this._viewFactory = viewFactory;
                this._cultureInfo = cultureInfo;
                this._synchrozationContext = synchronizationContext;
            }

            public ViewsFactory ViewFactory { get { return this._viewFactory; } }

            /// <summary>
            /// The factory must be the same object, while culture and context only need to compare
            /// equal, so two equal CultureInfo instances share one cache entry.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj.GetType() != typeof(RepositoryKey))
                {
                    return false;
                }

                RepositoryKey that = (RepositoryKey)obj;
                return
                  (
                  object.ReferenceEquals(this._viewFactory, that._viewFactory) &&
                  this._cultureInfo.Equals(that._cultureInfo) &&
                  this._synchrozationContext.Equals(that._synchrozationContext)
                  );
            }

            public override int GetHashCode()
            {
                // XOR of the three hash codes keeps equal keys hashing equally, as Equals
                // requires.
                return (
                  this._viewFactory.GetHashCode() ^
                  this._cultureInfo.GetHashCode() ^
                  this._synchrozationContext.GetHashCode());
            }
        };

        /// <summary>
        /// Values are weak, so the dictionary alone does not keep a LocalizedResources alive.
        /// </summary>
        private static readonly Dictionary<RepositoryKey, WeakReference> _dictionary;
        private static readonly object _sync;

        static LocalizedResourcesRespository()
        {
            LocalizedResourcesRespository._sync = new object();
            LocalizedResourcesRespository._dictionary =
              new Dictionary<RepositoryKey, WeakReference>();
        }

        /// <summary>
        /// Returns a LocalizedResources instance that fetches values from the given ViewsFactory
        /// for the given culture info object and eventually the given synchronization context.
        /// </summary>
        public static LocalizedResources GetLocalizedResources(
          ViewsFactory viewFactory, 
          CultureInfo cultureInfo)
        {
            // The context is taken from the calling thread, so the same factory and culture used
            // from two UI threads get separate instances.
            SynchronizationContext synchrozationContext = SynchronizationContext.Current;

            RepositoryKey repositoryKey =
              new RepositoryKey(viewFactory, cultureInfo, synchrozationContext);

            lock (_sync)
            {
                if (LocalizedResourcesRespository._dictionary.ContainsKey(repositoryKey) == true)
                {
                    WeakReference weakReference =
                        LocalizedResourcesRespository._dictionary[repositoryKey];

                    if (weakReference.IsAlive == true)
                    {
                        return (LocalizedResources)(weakReference.Target);
                    }

                    // The target was collected, so a fresh instance goes into the existing weak
                    // reference; the key stays, and the factory's Disposed subscription needs no
                    // renewal.
                    LocalizedResources localizedResource
                        = CreateAndInitializatLocalizedResources(
                              viewFactory,
                              cultureInfo,
                              synchrozationContext);

                    weakReference.Target = localizedResource;

                    return localizedResource;
                }
                else
                {
                    // Subscribing only when no key exists for this factory attaches the handler
                    // once per factory. For example, a request for en-US subscribes, and a later
                    // de-DE request for the same factory finds the en-US key and skips
                    // subscribing.
                    RepositoryKey existingRepositoryKey =
                      LocalizedResourcesRespository._dictionary.Keys.FirstOrDefault(a => object.ReferenceEquals(a.ViewFactory, viewFactory));

                    if (existingRepositoryKey == null)
                    {
                        viewFactory.Disposed += ViewsFactoryDisposed;
                    }

                    //This view factory needs a new localized resources instance...
                    LocalizedResources localizedResource =
                      CreateAndInitializatLocalizedResources(
                        viewFactory,
                        cultureInfo,
                        synchrozationContext);

                    WeakReference weakReference = new WeakReference(localizedResource);
                    LocalizedResourcesRespository._dictionary.Add(repositoryKey, weakReference);
                    return localizedResource;
                }
            }
        }

        private static LocalizedResources CreateAndInitializatLocalizedResources(
          ViewsFactory viewFactory,
          CultureInfo cultureInfo,
          SynchronizationContext synchrozationContext)
        {
            // The constructor records the context's thread as owner, so the instance is only
            // usable on that thread.
            LocalizedResources localizedResources = new LocalizedResources(synchrozationContext);
            // The factory fills the values while the repository lock is still held.
            viewFactory.SetLocalizedResources(localizedResources, cultureInfo);
            return localizedResources;
        }

        private static void ViewsFactoryDisposed(object sender, EventArgs e)
        {
            ViewsFactory viewFactory = sender as ViewsFactory;
            lock (LocalizedResourcesRespository._sync)
            {
                // Unsubscribing here pairs with the single subscription made when the factory's
                // first key was added.
                viewFactory.Disposed -= ViewsFactoryDisposed;

                // The matching keys are copied with ToList because removing entries while
                // enumerating Keys would throw.
                var existingKeys =
                  LocalizedResourcesRespository._dictionary.Keys.Where(
                    a => object.ReferenceEquals(a.ViewFactory, viewFactory)).ToList();

                foreach (RepositoryKey existingKey in existingKeys)
                {
                    LocalizedResourcesRespository._dictionary.Remove(existingKey);
                }
            }
        }
    }
}
