namespace Lanteno.Rummage.Interfaces.Other
{
    /// <summary>
    /// How many threads parallel loops may use
    /// </summary>
    public interface IParallelForEachSettings
    {
        /// <summary>
        /// Most threads a parallel loop may use; 0 runs the loop on one thread
        /// </summary>
        int MaxDegreesOfParallism { get; }

        /// <summary>
        /// Most threads a parallel loop may use while the main window is hidden
        /// </summary>
        int MaxDegreesOfParallismWhenInTray { get; }
    }
}
