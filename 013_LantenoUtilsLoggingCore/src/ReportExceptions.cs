/*
 * Delegate shape for reporting a caught exception, answered with a message box response.
 */
using System;

namespace Lanteno.Utils.LoggingCore
{
    public delegate MessageBoxResponseLanteno ReportBreakPointUpHandler(string module, string method, string block, Exception ex, params string[] parameters);
}
