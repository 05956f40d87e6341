using System;

namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// Arguments for receiving user input.
    /// </summary>
    public class InputReceivedArgs : EventArgs
    {
        /// <summary>
        /// Copies only Text from the communication-layer arguments, so e must not be null.
        /// </summary>
        internal InputReceivedArgs(Communication.InputReceivedArgs e)
        {
            this.Text = e.Text;
        }

        internal InputReceivedArgs(string text)
        {
            this.Text = text;
        }

        /// <summary>
        /// Text received from the system user.
        /// </summary>
        public string Text { get; }
    }
}
