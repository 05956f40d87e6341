/*
 * Modal busy overlay that sizes itself to its owner and closes itself when its view model raises
 * ProcessDone.
 */
using System.Windows;

namespace Obledex.CodeScanner.View
{
    public partial class BusyWindow : Window
    {
        public BusyWindow(ViewModel.BusyWindow dataContext, Window ownerWindow)
        {
            this.WindowState = ownerWindow.WindowState;
            this.Width = ownerWindow.Width;
            this.Height = ownerWindow.Height;
            this.Owner = ownerWindow;
            dataContext.ProcessDone += (sender, e) =>
            {
                // Close is queued on the UI dispatcher, so it runs on the UI thread whichever
                // thread raises ProcessDone.
                Application.Current.Dispatcher.BeginInvoke(new System.Action(this.Close));
            };
            DataContext = dataContext;
            InitializeComponent();
        }
    }
}
