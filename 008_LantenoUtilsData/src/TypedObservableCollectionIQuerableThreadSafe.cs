/*
 * Keeps an ObservableCollection in step with a source sequence and marshals its changes onto a WPF
 * dispatcher thread. RefreshListFromSource compares a snapshot of the source with the current
 * items, removing those no longer present and appending new ones. Each removal or add runs
 * directly on the dispatcher's thread or is sent there through Invoke. For a batch of more than
 * five adds, change notices are suspended and a single Reset notice is raised at the end. The
 * overridden CollectionChanged event is gated by the suspend flag, so NotifyChanges must clear
 * that flag before it raises the Reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Lanteno.Utils.Interfaces.Lists;
using System.Collections.Specialized;
using System.Windows.Threading;
using System.Linq;
using Lanteno.Utils.Interfaces.Repository;

namespace Lanteno.Utils.Data
{
	public class TypedObservableCollectionIQuerableThreadSafe<T> : ObservableCollection<T>, ITypedObservableCollectionIQuerableThreadSafe<T>
	{
		/// <summary>
		/// Backing field for UnitOfWork; only the last constructor sets it, and nothing else here
		/// reads it.
		/// </summary>
		IUnitOfWork _UnitOfWork;

		public Lanteno.Utils.Interfaces.Repository.IUnitOfWork UnitOfWork
		{
			get { return _UnitOfWork; }
			set { _UnitOfWork = value; }
		}

		/// <summary>
		/// Source sequence that RefreshListFromSource(bool) re-reads on each call; the
		/// dispatcher-only constructor leaves it null until a list-taking overload sets it.
		/// </summary>
		private IEnumerable<T> listThisIsConnectedFrom;

		// Constructors 
		public TypedObservableCollectionIQuerableThreadSafe(Dispatcher uiDispatcher, IQueryable<T> list)
			: base(list)
		{
			// Must be set before any refresh, since every add and remove compares this
			// dispatcher's thread with the calling thread.
			UIDispatcherForCollection = uiDispatcher;
			listThisIsConnectedFrom = list;
		}

		public TypedObservableCollectionIQuerableThreadSafe(Dispatcher uiDispatcher)
		{
			UIDispatcherForCollection = uiDispatcher;
		}

		public TypedObservableCollectionIQuerableThreadSafe(Dispatcher uiDispatcher, List<T> list)
			: base(list)
		{
			UIDispatcherForCollection = uiDispatcher;
			listThisIsConnectedFrom = list;
		}

		public TypedObservableCollectionIQuerableThreadSafe(Dispatcher uiDispatcher, IQueryable<T> list, IUnitOfWork uow)
			: base(list)
		{
			UIDispatcherForCollection = uiDispatcher;
			UnitOfWork = uow;

			
			listThisIsConnectedFrom = list;
			
		}

		#region IRefreshable

		public void RefreshFromSource()
		{
		}
		#endregion

		#region IEditableCollectionView	Members

		/// <summary>
		/// Creates an item through its parameterless constructor and appends it to the collection.
		/// When T is an interface, it instead instantiates the runtime type of the first item.
		/// </summary>
		public object AddNew()
		{
			T newItem;
			if (typeof(T).IsInterface)
			{
				if (this.Count > 0)
				{
					//This is because of a limitation of generics
					//base[0] is my way to get around this limitation.
					newItem = (T)Activator.CreateInstance(base[0].GetType());
				}
				else
				{
					// An interface cannot be instantiated, and with no items there is no concrete
					// type to copy.
					throw new Exception("Can not add item to generic list with no items already existing and the type being an interface");
				}
			}
			else
			{
				newItem = (T)Activator.CreateInstance(typeof(T));
			}

			if (newItem != null)
			{
				Add(newItem);
			}

			return newItem;
		}

		public bool CanAddNew
		{
			// Always reports true, even when T is an interface and the collection is empty, a case
			// in which AddNew throws.
			get { return true; }
		}

		public bool CanCancelEdit
		{
			get
			{
				return false;
			}
		}

		public bool CanRemove
		{
			get { throw new NotImplementedException(); }
		}

		public void CancelEdit()
		{
			throw new NotImplementedException();
		}

		public void CancelNew()
		{
			throw new NotImplementedException();
		}

		public void CommitEdit()
		{
			throw new NotImplementedException();
		}

		public void CommitNew()
		{
		}

		public object CurrentAddItem
		{
			get
			{
				throw new NotImplementedException();
			}
		}

		public object CurrentEditItem
		{
			get
			{
				throw new NotImplementedException();
			}
		}

		public void EditItem(object item)
		{
			throw new NotImplementedException();
		}

		public bool IsAddingNew
		{
			get
			{
				throw new NotImplementedException();
			}
		}

		public bool IsEditingItem
		{
			get
			{
				throw new NotImplementedException();
			}
		}

		public NewItemPlaceholderPosition NewItemPlaceholderPosition
		{
			get
			{
				throw new NotImplementedException();
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		public void Remove(object item)
		{
			throw new NotImplementedException();
		}

		//This is to remove the need for an event to fire the refresh of the collection
		//We will tie to a property of the parent list on a update.
		public void RefreshListFromSource(IQueryable list, bool refreshContentsOfItemsTo)
		{

			// The cast throws InvalidCastException if the sequence is not an IQueryable of T.
			listThisIsConnectedFrom = (IQueryable<T>)list;
			RefreshListFromSource(refreshContentsOfItemsTo);
		}

		public void RefreshListFromSource(System.Collections.IEnumerable list, bool refreshContentsOfItemsTo)
		{
			listThisIsConnectedFrom = (IEnumerable<T>)list;
			RefreshListFromSource(refreshContentsOfItemsTo);
		}

		public void RefreshListFromSource(bool refreshContentsOfItemsTo)
		{
			// Snapshots the source once, so the removal pass and the add pass both compare against
			// the same contents.
			List<T> listFromSource = listThisIsConnectedFrom.ToList();

			//Remove the removed
			//Cycle from the back as we are removing and that causes the list to change
			if (this.Count > 0)
			{
				// Removing at index i never shifts the indices below i, which are still to be
				// visited.
				for (int i = this.Count - 1; i >= 0; i--)
				{
					// Contains uses T's default equality, so a source item equal to a current item
					// keeps it in place.
					if (!listFromSource.Contains(this[i]))
					{
						//Need to remove these within the UI context, as the adds below
						if (UIDispatcherForCollection.Thread != System.Threading.Thread.CurrentThread)
						{
							// Invoke blocks until the UI thread has removed the item, so the next
							// index is checked against the updated list.
							UIDispatcherForCollection.Invoke(DispatcherPriority.Render, new System.Threading.ThreadStart(delegate { RemoveAt(i); }));
						}
						else
						{
							RemoveAt(i);
						}
					}
				}
			}

			//Add the added
			if (this.Count < listFromSource.Count)
			{
				var addedList = listFromSource.Except(this);

				bool major = false;
				// Example: 6 new items are added with notices suspended and then reported as one
				// Reset, instead of as 6 separate Add notices.
				if (addedList.Count() > 5)
				{
					SuspendCollectionChangeNotification();
					major = true;
				}
				foreach (T item in addedList)
				{
					//Need to add these within the UI context
					if (UIDispatcherForCollection.Thread != System.Threading.Thread.CurrentThread)
					{
						UIDispatcherForCollection.Invoke(DispatcherPriority.Render, new System.Threading.ThreadStart(delegate { Add(item); }));
					}
					else
					{
						Add(item);
					}
				}

				if (major)
				{
					//The Reset as well
					if (UIDispatcherForCollection.Thread != System.Threading.Thread.CurrentThread)
					{
						UIDispatcherForCollection.Invoke(DispatcherPriority.Render, new System.Threading.ThreadStart(NotifyChanges));
					}
					else
					{
						NotifyChanges();
					}
				}
			}
		}

		#endregion

		#region Changed Events Override

		public Dispatcher UIDispatcherForCollection
		{
			get;
			set;
		}

		public override event NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>
		/// The base class raises only its own event, so this raises the one above, unless notices
		/// are suspended.
		/// </summary>
		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			// Copying the handler to a local keeps a handler removed between the null check and
			// the call from causing a null reference.
			NotifyCollectionChangedEventHandler handler = CollectionChanged;
			if (handler != null && !suspendCollectionChangeNotification)
			{
				handler(this, e);
			}
		}

		public void NotifyChanges()
		{
			// Resuming first is required, because OnCollectionChanged drops every notice while the
			// flag is set.
			ResumeCollectionChangeNotification();
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		#endregion

		#region SuspendCollectionChangeNotification
		/// <summary>
		/// While true, OnCollectionChanged raises nothing, so callers must end a suspension with
		/// NotifyChanges or Resume.
		/// </summary>
		private bool suspendCollectionChangeNotification;
		public void ResumeCollectionChangeNotification()
		{
			this.suspendCollectionChangeNotification = false;
		}

		public void SuspendCollectionChangeNotification()
		{
			this.suspendCollectionChangeNotification = true;
		}

		#endregion
	}

}
