using System;

namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// Arguments for interface switched event.
    /// </summary>
    public class InterfaceSwitchedArgs : EventArgs
    {
        /// <summary>
        /// Both names are stored exactly as given, without checks; OriginalInterface is the
        /// interface before the switch, CurrentInterface the one after.
        /// </summary>
        public InterfaceSwitchedArgs(string originalInterface, string currentInterface)
        {
            this.OriginalInterface = originalInterface;
            this.CurrentInterface = currentInterface;
        }

        /// <summary>
        /// The interface which the device is connected to at before switching.
        /// </summary>
        public string OriginalInterface { get; }

        /// <summary>
        /// The current interface which the device is connected to.
        /// </summary>
        public string CurrentInterface { get; }
    }
}
