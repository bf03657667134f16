using System.ComponentModel;
using Lanteno.Utils.PopupsWPF.Views;

namespace Lanteno.Utils.PopupsWPF.ViewModels
{
   /// <summary>
   /// A generic viewmodel that supports binding of objects in order to create a kind of 
   /// object/binding provider/transporter. For example, when an object needs to be passed to a viewmodel for editing
   /// or when a complex structure/consolidation of data needs to be collected.
   /// <para>Clients provide initial object via constructor or they use the method to provide object ("SetEntity()"). 
   /// This object is provided to the view via binding ("Entity").
   /// The viewmodel can be consulted for the state of the object after editing via a call to ("GetEntity()")</para>
   /// <para>It is the responsibility of the client to use <see cref="GenericViewModel{T}"/> properly especially if navigating
   /// away from the currently open view.</para>
   /// </summary>
   /// <see cref="GenericViewModel{T}"/>
   /// <typeparam name="T">T</typeparam>
   public class GenericViewModel<T> : IGenericViewModel<T>, IGenericInteractionView<T>, INotifyPropertyChanged
   {
      /// <summary>
      /// Assigning this property directly does not raise PropertyChanged, so bound views keep
      /// showing the old object; replace it through SetEntity instead.
      /// </summary>
      public T Entity { get; set; }

      #region IGenericViewModel
      /// <summary>
      /// Set the currently selected entity.
      /// </summary>
      /// <param name="entity">the entity</param>
      public void SetEntity(T entity)
      {
         Entity = entity;
         // Raised after the assignment so views read the new value, and raised even when the same
         // object is set again. The name must match the property exactly, or bindings will not
         // refresh.
         this.OnPropertyChanged("Entity");
      }

      /// <summary>
      /// Returns the selected entity.
      /// </summary>
      /// <returns>the selected entity.</returns>
      public T GetEntity()
      {
         return this.Entity;
      }
      #endregion

      #region inotifyimplemenatation
      public event PropertyChangedEventHandler PropertyChanged;

      public void OnPropertyChanged(string property)
      {
         // The event is null when no view has subscribed.
         if (PropertyChanged != null)
         {
            PropertyChanged(this, new PropertyChangedEventArgs(property));
         }
      }
      #endregion
   }
}
