/*
 * Shows an exception view model in a window that copies its owner's state, width and height and is
 * owned by it; the close handler just closes it.
 */
using System.Windows;

namespace Obledex.CodeScanner.View
{
    public partial class ExceptionWindow : Window
    {
        public ExceptionWindow(ViewModel.ExceptionWindow dataContext, Window ownerWindow)
        {
            this.WindowState = ownerWindow.WindowState;
            this.Width = ownerWindow.Width;
            this.Height = ownerWindow.Height;
            this.Owner = ownerWindow;
            DataContext = dataContext;
            InitializeComponent();
        }

        private void CloseClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
