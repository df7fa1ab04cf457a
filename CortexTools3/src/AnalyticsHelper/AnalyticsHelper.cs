using System;
using System.Diagnostics;

namespace CortexTools3.AnalyticsHelper
{
    /// <summary>
    /// Records crashes; there is no analytics back end, so they go to the trace listeners.
    /// </summary>
    public static class AnalyticsHelper
    {
        /// <summary>
        /// Records the exception.
        /// </summary>
        /// <param name="ex">The exception.</param>
        public static void TrackCrash(Exception ex)
        {
            Trace.TraceError(ex.ToString());
        }
    }
}
