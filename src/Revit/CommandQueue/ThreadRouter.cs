namespace RalveZo.Revit.CommandQueue
{
    /// <summary>
    /// Which thread a piece of work runs on.
    /// </summary>
    public enum ThreadRouter
    {
        /// <summary>Revit's main thread, through the queue's ExternalEvent.</summary>
        Main,

        /// <summary>Revit's main thread like Main, after which the queue hands the thread back to
        /// Revit; work queued behind it runs on the next raise of the event.</summary>
        MainRelease,

        /// <summary>A background thread, so it may wait on work queued for the main thread.</summary>
        Secondary
    }
}
