namespace Lanteno.Utils.PopupsWPF.Views
{
   /// <summary>
   /// A viewmodel that is handed an object to show or edit and hands it back afterwards.
   /// </summary>
   /// <typeparam name="T">T</typeparam>
   public interface IGenericViewModel<T>
   {
      /// <summary>
      /// Set the currently selected entity.
      /// </summary>
      /// <param name="entity">the entity</param>
      void SetEntity(T entity);

      /// <summary>
      /// Returns the selected entity.
      /// </summary>
      /// <returns>the selected entity.</returns>
      T GetEntity();
   }
}
