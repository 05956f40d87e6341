namespace Obledex.CodeScanner.ViewModel
{
    /// <summary>
    /// Shows a confirm window to the user.
    /// </summary>
    public delegate void ConfirmAction(ConfirmWindow confirmWindow);
}
