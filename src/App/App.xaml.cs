/*
 * Starts the WPF application and sets up two process-wide hooks. Main only constructs App, because
 * the constructor itself calls Run(), so the message loop runs inside it. One hook turns unhandled
 * dispatcher exceptions into dialogs. The other lets any TextBox commit its binding when Return is
 * pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Obledex.CodeScanner
{
    public partial class App : Application
    {
        [STAThread]
        public static void Main()
        {
            new App();
        }

        public App()
        {
            InitializeComponent();
            // Register both handlers before Run(), so they are active from the first window
            // onward.
            Current.DispatcherUnhandledException += DispatcherUnhandledExceptionHandler;
            // A class handler fires for every TextBox in the application, so no XAML has to opt
            // in.
            EventManager.RegisterClassHandler(typeof(TextBox), UIElement.KeyUpEvent, new KeyEventHandler(TextBoxKeyUp));
            Run();
        }

        /// <summary>
        /// Walks the exception and then each InnerException in turn. Each level that is not a
        /// XamlParseException or an AggregateException shows a dialog, so those two wrapper types
        /// never show a dialog of their own. The exception counts as handled if any level carries a
        /// "Warn" data entry; otherwise Handled stays false and WPF treats it as unhandled after
        /// the dialogs close.
        /// </summary>
        private void DispatcherUnhandledExceptionHandler(object sender, DispatcherUnhandledExceptionEventArgs args) 
        {
            Exception exception = args.Exception;
            while (exception != null)
            {
                args.Handled |= exception.Data.Contains("Warn");
                Type exceptionType = exception.GetType();
                if (exceptionType != typeof(System.Windows.Markup.XamlParseException) && exceptionType != typeof(AggregateException))
                {
                    // If a "Title" entry exists but is not a string, `as` yields a null title.
                    string title = exception.Data.Contains("Title") ? exception.Data["Title"] as string : exceptionType.ToString();
                    // A modal owned window is used only once the main window is loaded; before
                    // that, a plain message box is used.
                    if (Current.MainWindow != null && Current.MainWindow.IsLoaded)
                    {
                        View.ExceptionWindow window = new View.ExceptionWindow(new ViewModel.ExceptionWindow(title, exception.Message), Current.MainWindow);
                        window.ShowDialog();
                    } 
                    else
                    {
                        MessageBox.Show(exception.Message, title);
                    } 
                }
                exception = exception.InnerException;
            }
        }

        static private void TextBoxKeyUp(object sender, KeyEventArgs e)
        {
            // TextBox.Text normally updates its source on focus loss, so Return pushes the typed
            // text to the bound property immediately.
            if (e.Key == Key.Return) 
            {
                TextBox textBox = sender as TextBox;
                textBox?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }
        }
    }
}
