/*
 * Modal confirmation dialog sized to match its owner. Return runs the view model's Confirm command
 * and then closes the dialog. Escape closes it without running anything.
 */
using System.Windows;
using System.Windows.Input;

namespace Obledex.CodeScanner.View
{
    public partial class ConfirmWindow : Window
    {
        public ConfirmWindow(ViewModel.ConfirmWindow dataContext, Window ownerWindow)
        {
            this.WindowState = ownerWindow.WindowState;
            this.Width = ownerWindow.Width;
            this.Height = ownerWindow.Height;
            this.Owner = ownerWindow;
            // DataContext is set before InitializeComponent, so XAML bindings see it as they load.
            DataContext = dataContext;
            InitializeComponent();
        }

        private void KeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                (DataContext as ViewModel.ConfirmWindow).Confirm.Execute(null);
                this.Close();
            }
            else if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// This handler only closes the dialog; it runs no command itself.
        /// </summary>
        private void ConfirmClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
