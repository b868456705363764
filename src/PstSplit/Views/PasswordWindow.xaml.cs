/*
 * Modal prompt that shows a file name and collects a password; callers read Password after
 * ShowDialog returns true.
 */
namespace PstSplit.Views
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for PasswordWindow.xaml
    /// </summary>
    public partial class PasswordWindow : Window
    {
        /// <summary>
        /// Stays empty unless OK is clicked, so a cancelled or closed dialog yields an empty
        /// string.
        /// </summary>
        public string Password { get; private set; } = string.Empty;

        public PasswordWindow(string fileName)
        {
            this.InitializeComponent();
            // Owned by the main window, so it stays above it and minimizes with it.
            this.Owner = Application.Current.MainWindow;
            this.FileNameText.Text = fileName;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            this.Password = this.PstPasswordBox.Password;
            this.DialogResult = true;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
