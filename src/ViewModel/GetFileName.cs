namespace Obledex.CodeScanner.ViewModel
{
    /// <summary>
    /// Asks the user for a file name; null when cancelled.
    /// </summary>
    public delegate void GetFileName(ref string filename);
}
