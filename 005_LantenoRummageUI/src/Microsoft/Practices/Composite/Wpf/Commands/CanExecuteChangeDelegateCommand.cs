/*
 * A Prism DelegateCommand<T> that also implements IDelegateCommand, forwarding that interface's
 * RaiseCanExecuteChanged to the base method so code holding only the interface can make bound
 * controls query CanExecute again.
 */
using Microsoft.Practices.Prism.Commands;
using System;

namespace Microsoft.Practices.Composite.Wpf.Commands
{
    public class CanExecuteChangeDelegateCommand<T> : DelegateCommand<T>, IDelegateCommand
    {
        public CanExecuteChangeDelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
            : base(executeMethod, canExecuteMethod)
        {
        }

        #region IDelegateCommand Members
        void IDelegateCommand.RaiseCanExecuteChanged()
        {
            RaiseCanExecuteChanged();
        }
        #endregion
    }
}
