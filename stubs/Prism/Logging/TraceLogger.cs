// Stand-in for Prism's logging (Microsoft.Practices.Prism.Logging), written for CortexTools3's Bootstrapper.
using System.Diagnostics;

namespace Microsoft.Practices.Prism.Logging
{
    /// <summary>
    /// Logger that writes to System.Diagnostics.Trace.
    /// </summary>
    public class TraceLogger : ILoggerFacade
    {
        /// <summary>
        /// Writes the message to the trace listeners.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Log(string message)
        {
            Trace.WriteLine(message);
        }
    }
}
