namespace Obledex.CodeScanner.ViewModel
{
    /// <summary>
    /// Called when the devices are found and the main window's view model is ready.
    /// </summary>
    public delegate void EnumerationDone(MainWindow mainWindow);
}
