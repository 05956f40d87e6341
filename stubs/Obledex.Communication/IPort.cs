// Stand-in for the maker's Obledex.Communication library, which cannot be had here (see README).
using System;

namespace Obledex.Communication
{
    /// <summary>
    /// A port that sends a command frame to a scanner and returns the answer frame.
    /// </summary>
    public interface IPort : IDisposable
    {
        string Name { get; }

        string Send(string command);
    }
}
