// Stand-in for Prism 4's Microsoft.Practices.Prism.Logging (Prism is not served by any registry).
namespace Microsoft.Practices.Prism.Logging
{
    /// <summary>
    /// Kind of a logged message.
    /// </summary>
    public enum Category
    {
        Debug,
        Exception,
        Info,
        Warn
    }

    /// <summary>
    /// Importance of a logged message.
    /// </summary>
    public enum Priority
    {
        None,
        High,
        Medium,
        Low
    }

    /// <summary>
    /// Logger that the framework writes its messages to.
    /// </summary>
    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }
}
