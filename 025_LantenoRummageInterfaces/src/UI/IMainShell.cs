namespace Lanteno.Rummage.Interfaces.UI
{
    /// <summary>
    /// The main shell window of the app; whatever is registered under it must be a Window
    /// </summary>
    public interface IMainShell
    {
    }
}
