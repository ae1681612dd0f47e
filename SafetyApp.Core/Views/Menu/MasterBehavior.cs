namespace SafetyApp.Core.Views.Menu
{
    /// <summary>
    /// Specifies the behavior of a MasterDetailPage
    /// </summary>
    public enum MasterBehavior
    {
        /// <summary>
        /// Default behavior for the platform.
        /// </summary>
        Default,

        /// <summary>
        /// In Popover mode, the Master Page will have its space diminished and the Detail will display a popover from the Master.
        /// </summary>
        Popover,

        /// <summary>
        /// In Split mode, the Master and Detail page will be displayed side by side on larger screens until the user taps the MasterPage; the MasterPage will then pop over the DetailPage.
        /// </summary>
        Split,

        /// <summary>
        /// In SplitOnLandscape mode, the MasterPage displays split on screens in landscape mode until the user presses the MasterPage, when the Master will pop over the Detail. In portrait mode, the MasterPage will pop over the Detail by default.
        /// </summary>
        SplitOnLandscape,

        /// <summary>
        /// In SplitOnPortrait mode, the Master and Detail page will be displayed side by side on screens in portrait mode until the user presses the MasterPage, when the Master will pop over the Detail. In landscape mode, the MasterPage will pop over the Detail by default.
        /// </summary>
        SplitOnPortrait
    }
}
