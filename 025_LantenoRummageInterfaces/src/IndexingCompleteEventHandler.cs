using System;

namespace Lanteno.Rummage.Interfaces
{
    /// <summary>
    /// Raised by the progress service when the remaining work goes from some to none
    /// </summary>
    /// <param name="sender">The progress service</param>
    /// <param name="e">Empty event args</param>
    public delegate void IndexingCompleteEventHandler(object sender, EventArgs e);
}
