namespace Obledex.CodeScanner.ViewModel
{
    /// <summary>
    /// Shows a busy window until its process is done.
    /// </summary>
    delegate void BusyAction(BusyWindow busyWindow);
}
