namespace Lanteno.Utils.Enums
{
    /// <summary>
    /// What a method marked with LantenoMethodLogger has logged about its calls.
    /// </summary>
    public enum LogTypeEnum
    {
        /// <summary>
        /// Nothing is logged
        /// </summary>
        None
    }

    /// <summary>
    /// The parts of an application that log under their own name.
    /// </summary>
    public enum LoggingAppComponentEnums
    {
        BusinessIndexAndCapture
    }
}
