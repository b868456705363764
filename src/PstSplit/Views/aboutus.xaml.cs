/*
 * About dialog that fills its labels from the shared tool-details constants and opens hyperlinks
 * in the system's default browser.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using PstSplit.ToolDetails;

namespace PstSplit.Views
{
    public partial class aboutus : Window
    {
        public aboutus()
        {
            InitializeComponent();
            Title = CToolDetails.ToolTitle;
            // The version suffix is a fixed string and is not read from the assembly.
            ToolName.Text = CToolDetails.ToolName + " v1.0.0.1";
            // The Uri constructor throws if HomeLink is not a valid absolute URI, which would stop
            // the dialog from being built.
            var uri = new Uri(CToolDetails.HomeLink);

            websiteLink.NavigateUri = uri;
            tbWebsiteLink.Text = CToolDetails.HomeLink;
            salesLink.Text = CToolDetails.SalesLink;
            supportLink.Text = CToolDetails.SupportLink;
        }
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = e.Uri.AbsoluteUri,
                UseShellExecute = true
            });

            // Marking the event handled keeps the Hyperlink from trying to navigate again on its
            // own.
            e.Handled = true;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
