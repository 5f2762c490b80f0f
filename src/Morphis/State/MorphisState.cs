namespace RalveZo.Morphis.State
{
    /// <summary>
    /// The interaction mode the add-in is in.
    /// </summary>
    public enum AppState
    {
        Idle,
        SelectingArrayOrientation
    }

    /// <summary>
    /// The add-in's current mode. A mode other than Idle is entered only from Idle, and Idle can
    /// always be entered.
    /// </summary>
    public static class MorphisState
    {
        public static AppState Current { get; private set; } = AppState.Idle;

        /// <summary>
        /// Returns false and keeps the current mode when leaving a non-Idle mode for another
        /// non-Idle mode.
        /// </summary>
        public static bool Change(AppState newState)
        {
            if (newState != AppState.Idle && Current != AppState.Idle)
                return false;

            Current = newState;
            return true;
        }
    }
}
