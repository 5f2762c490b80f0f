using System;
using System.Diagnostics;

namespace RalveZo.Revit.CommandQueue
{
    public static class JobNotifier
    {
        /// <summary>
        /// Reports a queued job that ended in an exception, under the job's id.
        /// </summary>
        public static void NotifyException(Guid id, Exception e)
        {
            Trace.TraceError("Job {0} failed: {1}", id, e);
        }
    }
}
