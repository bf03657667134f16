using System;

namespace Lanteno.Rummage.Interfaces
{
    /// <summary>
    /// Raised by the progress service each time one of its counters or flags changes
    /// </summary>
    /// <param name="sender">The progress service</param>
    /// <param name="e">Empty event args</param>
    public delegate void IndexingProgressChangedEventHandler(object sender, EventArgs e);
}
