namespace Garviro.Essentials.Enums
{
    /// <summary>
    /// Members take 0, 1 and 2 in declaration order. Reordering them changes any value that was
    /// stored or sent as an int.
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// A user's finger entered and left the device screen quickly.
        /// This is the most common type of user input and is normally used to signify a selection like touching an ice cream icon on the screen to start ice cream eating.
        /// </summary>
        Click,
        /// <summary>
        /// A user's finger held down the device screen for an extended period of time before exiting the screen.
        /// This type of event is used in the same way as a left click on a desktop computer,
        /// but typically reserved for more advanced actions like dragging.
        /// </summary>
        LongPress,
        /// <summary>
        /// This reports a Bluetooth state change, not a finger gesture like the members above.
        /// </summary>
        BluetoothState
    }
}
