namespace Lanteno.Rummage.Interfaces.Other
{
    /// <summary>
    /// The main screen as far as the start-up of the settings needs it
    /// </summary>
    public interface IRummageMainScreenController
    {
        /// <summary>
        /// Count one more start of the app, and set up the first-run screens if this is the first
        /// </summary>
        void InitFirstTimeStartupRoutineAndIncrementAppLoadCount();
    }
}
