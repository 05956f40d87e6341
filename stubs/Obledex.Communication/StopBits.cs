// Stand-in for the maker's Obledex.Communication library, which cannot be had here (see README).
namespace Obledex.Communication
{
    /// <summary>
    /// Stop bits of a serial line.
    /// </summary>
    public enum StopBits
    {
        None,
        One,
        Two,
        OnePointFive
    }
}
