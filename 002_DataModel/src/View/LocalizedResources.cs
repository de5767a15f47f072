using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace Fdi.Ui.View
{
    /// <summary>
    /// This collection contains localized resources values in intended brushes, images and text forms.
    /// The contents can be injected into User Interface's widgets such as main menu, grid etc. The
    /// values are fetched using the <see cref="ViewsFactory.SetLocalizedResources"/> method of implementation of <see cref="ViewsFactory"/>.
    /// </summary>
    public class LocalizedResources : INotifyPropertyChanged
    {
        private readonly SynchronizationContext _synchrozationContext;
        private readonly Dictionary<object, object> _localizationData;
        private bool _propertyChangedNotificationPosted;
        private Thread _ownerThread;

        internal LocalizedResources(
          SynchronizationContext synchrozationContext)
        {
            this._synchrozationContext = synchrozationContext;
            // Send runs the delegate synchronously on the context, so the owner thread is recorded
            // before the constructor returns. Every later read or write must come from that
            // thread, or VerifyAccess throws.
            synchrozationContext.Send((o) => { this._ownerThread = Thread.CurrentThread; }, null);
            this._localizationData = new Dictionary<object, object>();
            this._propertyChangedNotificationPosted = false;
        }
        

        /// <summary>
        /// Returns the value of the localization data that associated with the specified key. It
        /// returns null if the specified key does not exist.
        /// </summary>
        public object this[object key]
        {
            get
            {
                this.VerifyAccess();
                if (this._localizationData.ContainsKey(key))
                {
                    object resource = this._localizationData[key];

                    // Images are handed out as clones, so each caller gets its own copy and cannot
                    // change the stored instance.
                    if (resource is BitmapImage image)
                    {
                        return image.Clone();
                    }

                    return resource;

                }
                // A missing key yields null instead of throwing, so null here cannot tell a
                // missing key from a key stored with null.
                return null;
            }
            set
            {
                this.VerifyAccess();
                this._localizationData[key] = value;

                // Writes are coalesced. Setting twenty keys in a row before the posted callback
                // runs produces one "Item[]" notification, not twenty.
                if (this._propertyChangedNotificationPosted)
                {
                    //We already posted an event to callback context. We don't need to add another
                    //notification in the pending messages.

                    return;
                }

                // Post is asynchronous, so the notification is raised later on the context, after
                // this setter has returned.
                this._synchrozationContext.Post(
                    (state) =>
                    {
                        this.RaisePropertyChangedEventForIndexer();
                    },
                    null);

                this._propertyChangedNotificationPosted = true;
            }
        }

        private void VerifyAccess()
        {
            if (this._ownerThread != Thread.CurrentThread)
            {
                //This thread is not supposed to access the contents.
                throw new InvalidOperationException(
                          "The calling thread does not have access to this SynchronizationContext");
            }
        }

        private void RaisePropertyChangedEventForIndexer()
        {
            // Cleared before raising, so a handler that writes a value posts a fresh notification
            // instead of having it dropped.
            this._propertyChangedNotificationPosted = false;
            if (this.PropertyChanged != null)
            {
                // "Item[]" is the property name WPF bindings watch to refresh every indexer
                // binding at once.
                this.PropertyChanged(this, new PropertyChangedEventArgs("Item[]"));
            }
        }

        /// <summary>
        /// Indicates if key exists in <see cref="LocalizedResources"/>.
        /// </summary>
        /// <param name="key">A key to check.</param>
        /// <returns><c>true</c> if key exists in <see cref="LocalizedResources"/> , otherwise <c>false</c>.</returns>
        public bool ContainsKey(object key)
        {
            this.VerifyAccess();
            return this._localizationData.ContainsKey(key);
        }

        /// <summary>
        /// Gets a collection of keys.
        /// </summary>
        /// <value>The keys.</value>
        public IEnumerable<object> Keys
        {
            get
            {
                this.VerifyAccess();
                // Returns the live key collection. It reflects later writes, and adding a new key
                // while it is being enumerated makes the enumeration throw.
                return this._localizationData.Keys;
            }
        }

        /// <summary>
        /// Occurs when a property is changed in the View Model.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
