namespace Lanteno.Utils.Interfaces.Enums
{
    /// <summary>
    /// Where did we get this contact from
    /// </summary>
    public enum ContactSource
    {
        /// <summary>
        /// It was from the Outlook api
        /// </summary>
        Outlook,
        /// <summary>
        /// It was from a CSV file of contacts
        /// </summary>
        CSV,
    }
}
