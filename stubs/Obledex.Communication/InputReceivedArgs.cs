// Stand-in for the maker's Obledex.Communication library, which cannot be had here (see README).
using System;

namespace Obledex.Communication
{
    /// <summary>
    /// Text that a scanner sent on its own, such as a scanned code.
    /// </summary>
    public class InputReceivedArgs : EventArgs
    {
        public InputReceivedArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
