// Stand-in for the maker's Obledex.Communication library, which cannot be had here (see README).
namespace Obledex.Communication
{
    /// <summary>
    /// Parity of a serial line.
    /// </summary>
    public enum Parity
    {
        None,
        Odd,
        Even,
        Mark,
        Space
    }
}
