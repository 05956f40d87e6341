/*
 * Main view that wires its view model's callbacks to real UI: confirmation dialogs, a busy overlay
 * and file dialogs for parameter files. It also forwards category, device and item selections from
 * the XAML into the view model. All callbacks and handlers are attached in the constructor before
 * InitializeComponent, so they exist before any binding or event fires.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Obledex.CodeScanner.Model;
using Microsoft.Win32;

namespace Obledex.CodeScanner.View
{
    public partial class MainWindow : Window
    {
        private ViewModel.MainWindow dataContext = null;

        public MainWindow(ViewModel.MainWindow dataContext)
        {
            DataContext = dataContext;
            this.dataContext = dataContext;
            // Opens a modal confirmation dialog; the caller is blocked until the dialog closes.
            this.dataContext.ConfirmAction += (viewModel) =>
            {
                ConfirmWindow confirm = new ConfirmWindow(viewModel, this);
                confirm.ShowDialog();
            };
            // Invoke creates the busy window synchronously on the UI thread, so it has subscribed
            // to ProcessDone before BusyAction returns. ShowDialog is then queued with
            // BeginInvoke, so the caller is not blocked while the dialog is open.
            this.dataContext.BusyAction += (viewModel) =>
            {
                Window dialog = null;
                Application.Current.Dispatcher.Invoke(new System.Action(() => 
                    {
                        dialog = new BusyWindow(viewModel, this);
                    })
                 );
                Application.Current.Dispatcher.BeginInvoke(new System.Action(()=> 
                 {
                     dialog.ShowDialog();
                 })
                );
            };
            // Both delegates take the suggested name in through the ref parameter and give back
            // the chosen path, or null if the user cancels.
            this.dataContext.GetOpenFileName = this.OpenParameterFile;
            this.dataContext.GetSaveFileName = this.SaveParameterFile;
            InitializeComponent();
        }

        private void SelectedCategoryChanged(object sender, RoutedEventArgs e)
        {
            // Any sender whose DataContext is not an ICategory clears the selection to null. The
            // same applies to the handlers for devices and items.
            dataContext.SelectingCategory = (sender as FrameworkElement)?.DataContext as ICategory;
        }

        private void SelectedDeviceChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeView treeView = sender as TreeView;
            dataContext.SelectingDevice = treeView?.SelectedItem as Device;
        }

        private void SelectedItemChanged(object sender, RoutedEventArgs e)
        {
            dataContext.SelectingItem = (sender as FrameworkElement)?.DataContext as IDescriptable;
        }

        /// <summary>
        /// Opens the button's context menu on a normal click, anchored to the button.
        /// </summary>
        private void SelectableToolClicked(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            ContextMenu contextMenu = button.ContextMenu;
            if (contextMenu != null)
            {
                contextMenu.PlacementTarget = button;
                contextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// The folder sits under the user's Documents folder.
        /// </summary>
        private static readonly string ParameterFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\Delta Code Scanner";
        private void OpenParameterFile(ref string filename)
        {
            ProcessParameterFile(new OpenFileDialog(), ref filename);
        }

        private void SaveParameterFile(ref string filename)
        {
            ProcessParameterFile(new SaveFileDialog(), ref filename);
        }

        private void ProcessParameterFile(FileDialog dialog, ref string filename)
        {
            // The folder is created first, so the dialog's initial directory always exists.
            if (!Directory.Exists(ParameterFolder)) 
            {
                Directory.CreateDirectory(ParameterFolder);
            }
            dialog.DefaultExt = "bin";
            dialog.Filter = "parameter files (*.bin)|*.bin";
            dialog.RestoreDirectory = true;
            dialog.InitialDirectory = ParameterFolder;
            dialog.FileName = filename;

            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as a cancel.
            if (dialog.ShowDialog() == true)
            {
                filename = dialog.FileName;
            }
            else
            {
                filename = null;
            }
        }
    }
}
