namespace Lanteno.Utils.Interfaces.UI
{
    /// <summary>
    /// Interface for a default action for breadcrumb Bar, i.e. double clicked...
    /// </summary>
    public interface IDefaultAction
    {
        /// <summary>
        /// Method to call for seeing if default should go
        /// </summary>
        /// <returns></returns>
        bool DoDefaultAction();
    }
}
