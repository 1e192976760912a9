namespace ZWaveZnifferUI.Views
{
    /// <summary>
    /// Helper class with constants for for visual state names.
    /// </summary>
    internal static class VisualStates
    {
        // Constants for "VisualStateGroup" names.
        public const string GroupBusyStatus = "BusyStatusStates";
        public const string GroupVisibility = "VisibilityStates";

        // Constants for busy status "VisualState" names.
        public const string StateBusy = "Busy";
        public const string StateIdle = "Idle";

        // Constants for visibility "VisualState" names.
        public const string StateVisible = "Visible";
        public const string StateHidden = "Hidden";
    }
}
