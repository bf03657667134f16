using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Lanteno.Utils.Interfaces.Lists;

namespace Lanteno.Utils.Data
{
    /// <summary>
    /// Observable collection that raises each change notice on the dispatcher of the handler's
    /// target. It can also resync its items with the enumerable it was built from.
    /// </summary>
    public class ThreadSafeTypedObservableCollection <T> : ObservableCollection <T>, IThreadSafeTypedObservableCollection <T>
    {
        bool suspendCollectionChangeNotification;

        /// <summary>
        /// Backing store for the overridden CollectionChanged event. Handlers added through it are
        /// raised only by OnCollectionChanged below.
        /// </summary>
        NotifyCollectionChangedEventHandler collectionChangedHandler;
        IEnumerable <T> listThisIsConnectedFrom;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadSafeTypedObservableCollection{T}"/> class.
        /// </summary>
        /// <param name="list">The list.</param>
        public ThreadSafeTypedObservableCollection (IEnumerable <T> list) : base (list)
        {
            suspendCollectionChangeNotification = false;
            // The source is kept as well as copied. Each RefreshListFromSource enumerates it
            // again, so a lazy query runs again.
            listThisIsConnectedFrom = list;
        }

        /// <summary>
        ///     Occurs when the collection changes.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                NotifyCollectionChangedEventHandler notifyCollectionChangedEventHandler = collectionChangedHandler;
                NotifyCollectionChangedEventHandler collectionChangedEventHandler;
                // Lock-free add: the combined delegate is written only if no other thread replaced
                // the field since it was read. Otherwise the loop retries with the newer value.
                do
                {
                    collectionChangedEventHandler = notifyCollectionChangedEventHandler;
                    NotifyCollectionChangedEventHandler combinedHandler =
                        (NotifyCollectionChangedEventHandler) Delegate.Combine (collectionChangedEventHandler, value);
                    notifyCollectionChangedEventHandler = Interlocked.CompareExchange (ref collectionChangedHandler, combinedHandler, collectionChangedEventHandler);
                } while ( notifyCollectionChangedEventHandler != collectionChangedEventHandler );
            }
            remove
            {
                NotifyCollectionChangedEventHandler notifyCollectionChangedEventHandler = collectionChangedHandler;
                NotifyCollectionChangedEventHandler collectionChangedEventHandler;
                do
                {
                    collectionChangedEventHandler = notifyCollectionChangedEventHandler;
                    NotifyCollectionChangedEventHandler remainingHandler =
                        (NotifyCollectionChangedEventHandler) Delegate.Remove (collectionChangedEventHandler, value);
                    notifyCollectionChangedEventHandler = Interlocked.CompareExchange (ref collectionChangedHandler, remainingHandler, collectionChangedEventHandler);
                } while ( notifyCollectionChangedEventHandler != collectionChangedEventHandler );
            }
        }

        /// <summary>
        /// Notifies the changes, i.e, resumes change notification and raises a Reset action on
        /// <see cref="CollectionChanged"/>.
        /// </summary>
        public void NotifyChanges ()
        {
            // Resumes first, since a Reset raised while suspended would be dropped.
            ResumeCollectionChangeNotification ();
            OnCollectionChanged (new NotifyCollectionChangedEventArgs (NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Resumes the collection change notification.
        /// </summary>
        public void ResumeCollectionChangeNotification ()
        {
            suspendCollectionChangeNotification = false;
        }

        /// <summary>
        /// Suspends the collection change notification.
        /// </summary>
        public void SuspendCollectionChangeNotification ()
        {
            suspendCollectionChangeNotification = true;
        }

        /// <summary>
        /// Called when [collection changed].
        /// </summary>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing
        /// the event data.</param>
        protected override void OnCollectionChanged (NotifyCollectionChangedEventArgs e)
        {
            // The reentrancy block only covers handlers run here. Handlers posted to another
            // dispatcher run after it has been released.
            using ( BlockReentrancy () )
            {
                // While suspended, notices are discarded, not queued. PropertyChanged for Count
                // and Item[] still fires from the base class. NotifyChanges sends a Reset to make
                // up for the lost notices.
                if ( !suspendCollectionChangeNotification )
                {
                    NotifyCollectionChangedEventHandler notifyCollectionChangedEventHandler = collectionChangedHandler;
                    if ( notifyCollectionChangedEventHandler == null )
                    {
                        return;
                    }
                    // Each handler is dispatched on its own, because subscribers may belong to
                    // different UI threads.
                    foreach ( NotifyCollectionChangedEventHandler handler in notifyCollectionChangedEventHandler.GetInvocationList () )
                    {
                        DispatcherObject dispatcherObject =
                            handler.Target as DispatcherObject;
                        // Handlers whose target is not a DispatcherObject, static handlers
                        // included, run synchronously on the calling thread.
                        if ( dispatcherObject != null && !dispatcherObject.CheckAccess () )
                        {
                            // Posted asynchronously at DataBind priority, so the handler may see
                            // the collection after later changes. The same event args instance is
                            // shared with every handler.
                            dispatcherObject.Dispatcher.BeginInvoke (DispatcherPriority.DataBind, handler,
                                                              this, new object[] {e});
                        }
                        else
                        {
                            handler (this, e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes from source.
        /// </summary>
        public void RefreshFromSource ()
        {
        }

        #region IEditableCollectionView Members

        /// <summary>
        /// Adds the new.
        /// </summary>
        /// <returns></returns>
        public object AddNew ()
        {
            T val;
            // An interface cannot be instantiated, so the runtime type of the first item is used.
            // That type needs a public parameterless constructor, and a null first item throws.
            if ( typeof (T).IsInterface )
            {
                if ( Count > 0 )
                {
                    val = (T) Activator.CreateInstance (this[0].GetType ());
                }
                else
                {
                    throw new Exception ("Can not add item to generic list with no items already existing and the type being an interface");
                }
            }
            else
            {
                // Throws when T has no public parameterless constructor or is abstract.
                val = (T) Activator.CreateInstance (typeof (T));
            }

            if ( val != null )
            {
                Add (val);
            }
            return val;
        }

        /// <summary>
        /// Gets a value indicating whether this instance can add new.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can add new; otherwise, <c>false</c>.
        /// </value>
        public bool CanAddNew
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can cancel edit.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can cancel edit; otherwise, <c>false</c>.
        /// </value>
        public bool CanCancelEdit
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can remove.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can remove; otherwise, <c>false</c>.
        /// </value>
        /// <exception cref="System.NotSupportedException"></exception>
        public bool CanRemove
        {
            get { throw new NotSupportedException (); }
        }

        /// <summary>
        /// Cancels the edit.
        /// </summary>
        /// <exception cref="System.NotSupportedException"></exception>
        public void CancelEdit ()
        {
            throw new NotSupportedException ();
        }

        /// <summary>
        /// Cancels the new.
        /// </summary>
        /// <exception cref="System.NotSupportedException"></exception>
        public void CancelNew ()
        {
            throw new NotSupportedException ();
        }

        /// <summary>
        /// Commits the edit.
        /// </summary>
        /// <exception cref="System.NotSupportedException"></exception>
        public void CommitEdit ()
        {
            throw new NotSupportedException ();
        }

        /// <summary>
        /// Commits the new.
        /// </summary>
        public void CommitNew ()
        {
        }

        /// <summary>
        /// Gets the current add item.
        /// </summary>
        /// <value>The current add item.</value>
        /// <exception cref="System.NotSupportedException"></exception>
        public object CurrentAddItem
        {
            get { throw new NotSupportedException (); }
        }

        /// <summary>
        /// Gets the current edit item.
        /// </summary>
        /// <value>The current edit item.</value>
        /// <exception cref="System.NotSupportedException"></exception>
        public object CurrentEditItem
        {
            get { throw new NotSupportedException (); }
        }

        /// <summary>
        /// Edits the item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <exception cref="System.NotSupportedException"></exception>
        public void EditItem (object item)
        {
            throw new NotSupportedException ();
        }

        /// <summary>
        /// Gets a value indicating whether this instance is adding new.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is adding new; otherwise, <c>false</c>.
        /// </value>
        /// <exception cref="System.NotSupportedException"></exception>
        public bool IsAddingNew
        {
            get { throw new NotSupportedException (); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is editing item.
        /// </summary>
        /// <value><c>true</c> if this instance is editing item; otherwise, <c>false</c>.</value>
        /// <exception cref="System.NotSupportedException"></exception>
        public bool IsEditingItem
        {
            get { throw new NotSupportedException (); }
        }

        /// <summary>
        /// Gets or sets the new item placeholder position.
        /// </summary>
        /// <value>The new item placeholder position.</value>
        /// <exception cref="System.NotSupportedException"></exception>
        public System.ComponentModel.NewItemPlaceholderPosition NewItemPlaceholderPosition
        {
            get { throw new NotSupportedException (); }
            set { throw new NotSupportedException (); }
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <exception cref="System.NotSupportedException"></exception>
        public void Remove (object item)
        {
            throw new NotSupportedException ();
        }
        #endregion

        #region ILazyItemsControl Members

        /// <summary>
        /// Refreshes the list from source.
        /// </summary>
        /// <param name="refreshContentsOfItemsTo">is a boolean that indicates whether we should refersh all the items in listbox from undrlying source
        /// or just add or remove.</param>
        public void RefreshListFromSource (bool refreshContentsOfItemsTo)
        {
            // Snapshot of the source; membership tests use T's Equals. Walking backwards keeps the
            // indices still to be visited valid after RemoveAt.
            List <T> newList = listThisIsConnectedFrom.ToList ();
            for ( int i = Count - 1; i >= 0; i-- )
            {
                if (! newList.Contains (this[i]))
                {
                    // Each removal raises its own notice unless notifications are suspended.
                    RemoveAt (i);
                }
            }
            // After the removals every remaining item is in the snapshot, so a larger snapshot
            // means items may be missing.
            if ( Count < newList.Count )
            {
                // Except reads this collection fully before yielding, so the Adds below do not
                // disturb it. It yields each missing item once, in source order, and each is
                // appended at the end, not at its source position.
                IEnumerable <T> itemsNotCurrentlyInThisList = newList.Except (this);

                foreach ( T item in itemsNotCurrentlyInThisList )
                {
                    Add (item);
                }
            }
        }

        /// <summary>
        /// Refreshes the list from the given queryable source.
        /// </summary>
        /// <param name="list">The queryable source.</param>
        /// <param name="refreshContentsOfItemsTo">is a boolean that indicates whether we should refersh all the items in listbox from undrlying source
        /// or just add or remove.</param>
        public void RefreshListFromSource (IQueryable list, bool refreshContentsOfItemsTo)
        {
            // The cast throws InvalidCastException unless the argument is an IQueryable<T>. The
            // new source is kept for later refreshes.
            listThisIsConnectedFrom = (IQueryable <T>) list;
            RefreshListFromSource (refreshContentsOfItemsTo);
        }

        /// <summary>
        /// Refreshes the list from source.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="refreshContentsOfItemsTo">is a boolean that indicates whether we should refersh all the items in listbox from undrlying source
        /// or just add or remove.</param>
        public void RefreshListFromSource (IEnumerable list, bool refreshContentsOfItemsTo)
        {
            // The cast throws InvalidCastException unless the argument is an IEnumerable<T>. The
            // new source is kept for later refreshes.
            listThisIsConnectedFrom = (IEnumerable <T>) list;
            RefreshListFromSource (refreshContentsOfItemsTo);
        }
        #endregion
    }
}
