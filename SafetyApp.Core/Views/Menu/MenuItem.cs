using System.Windows.Input;

namespace SafetyApp.Core.Views.Menu
{
    /// <summary>
    /// Entry in the side menu; Command is executed with a null parameter when selected.
    /// </summary>
    public class MenuItem
    {
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the icon source.
        /// </summary>
        /// <value>The icon source.</value>
        public string IconSource { get; set; }

        /// <summary>
        /// Gets or sets the command
        /// </summary>
        public ICommand Command { get; set; }
    }
}
