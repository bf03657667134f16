namespace Microsoft.Practices.Composite.Wpf.Commands
{
    /// <summary>
    /// A command whose holders can tell it to re-query CanExecute.
    /// </summary>
    public interface IDelegateCommand
    {
        /// <summary>
        /// Raises CanExecuteChanged, so bound controls ask CanExecute again.
        /// </summary>
        void RaiseCanExecuteChanged();
    }
}
