using System;

namespace Lanteno.Rummage.Interfaces.Repository
{
    /// <summary>
    /// A tag standing for a date range: files modified or created in it match the tag
    /// </summary>
    public interface ISimpleTagDate
    {
        /// <summary>
        /// Start of the range
        /// </summary>
        DateTime Start { get; }

        /// <summary>
        /// End of the range
        /// </summary>
        DateTime End { get; }
    }
}
