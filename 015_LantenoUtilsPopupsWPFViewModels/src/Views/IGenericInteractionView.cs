namespace Lanteno.Utils.PopupsWPF.Views
{
   /// <summary>
   /// Marks what a popup view binds to when it shows an object of type T for interaction.
   /// </summary>
   /// <typeparam name="T">T</typeparam>
   public interface IGenericInteractionView<T>
   {
   }
}
