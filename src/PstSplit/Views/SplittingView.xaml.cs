/*
 * Code-behind for a user control that opens its hyperlinks in the system's default handler and
 * closes the application's main window from a button.
 */
using PstSplit.ToolDetails;
using PstSplit.loggers;
using PstSplit.ViewModels;
using PstSplit.Views;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace PstSplit.Views
{
    /// <summary>
    /// Interaction logic for SplittingView.xaml
    /// </summary>
    public partial class SplittingView : UserControl
    {
        public SplittingView()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // UseShellExecute lets the shell open the URI with its registered handler instead
                // of treating it as an executable.
                Process.Start(new ProcessStartInfo
                {
                    FileName = e.Uri.AbsoluteUri,
                    UseShellExecute = true
                });
            }
            catch { }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Targets the application's main window, whatever window hosts this control.
            Application.Current.MainWindow.Close();
        }
    }
}
