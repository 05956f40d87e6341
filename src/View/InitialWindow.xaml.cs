/*
 * Startup window that hands its view model a callback. When that callback delivers the main view
 * model, the window opens the main window and closes itself.
 */
using System.Windows;
using Obledex.CodeScanner.ViewModel;

namespace Obledex.CodeScanner.View
{
    public partial class InitialWindow : Window
    {
        public InitialWindow()
        {
            DataContext = new ViewModel.InitialWindow(new EnumerationDone(EnumerationDone));
            InitializeComponent();
        }

        private void EnumerationDone(ViewModel.MainWindow codeScanner)
        {
            // The callback is marshalled onto the UI dispatcher before any windows are created.
            // Making the new window Application.MainWindow also makes it the owner that App uses
            // for exception dialogs.
            Application.Current.Dispatcher.BeginInvoke(new System.Action(()=> {
                MainWindow window = new MainWindow(codeScanner);
                Application.Current.MainWindow = window;
                window.Show();
                Close();
            }));
        }
    }
}
