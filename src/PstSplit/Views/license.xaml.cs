/*
 * Dialog that activates a license either online from a typed key or offline from a chosen license
 * file, and can write a license request file for the support team. Both activation paths build a
 * LicenseController from CToolDetails identifiers and report problems in message boxes. On success
 * they update the license status through the main window or the shared MainViewModel, then close.
 * The radio button handlers switch which inputs are usable; the file path box is read-only in both
 * modes and is filled by the browse dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LicenseApi;
using PstSplit.ToolDetails;
using PstSplit.ViewModels;

namespace PstSplit.Views
{
    /// <summary>
    /// Interaction logic for license.xaml
    /// </summary>
    public partial class license : Window
    {
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
             Close();
        }

        public license()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Mode comes from radiobuttonOnline: checked means key activation, and anything else,
        /// including a null IsChecked, means file activation. Empty input, or a failed activation,
        /// shows a message and returns with the dialog still open.
        /// </summary>
        private void BtnActivate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool activated = false;
                string err = string.Empty;

                // A new controller is built on each click and is used only for the one activation
                // call below.
                var m = new LicenseController(
                    CToolDetails.ToolId,
                    CToolDetails.ToolName);

                if (radiobuttonOnline.IsChecked == true)
                {
                    // Trimmed so a key pasted with surrounding spaces is validated and sent
                    // without them.
                    string licenseKey = tbLicenseKey.Text.Trim();

                    if (string.IsNullOrWhiteSpace(licenseKey))
                    {
                        MessageBox.Show(
                            "Please enter a license key.",
                            CToolDetails.ToolTitle,
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                        return;
                    }

                    activated = m.ActivateLicenseByKey(
                        licenseKey,
                        CToolDetails.ModuleId,
                        out err);
                }
                else
                {
                    string filePath = LicenseFilePathTextBox.Text.Trim();

                    // The path must be non-blank and point to an existing file before it is handed
                    // to the controller.
                    if (string.IsNullOrWhiteSpace(filePath) ||
                        !System.IO.File.Exists(filePath))
                    {
                        MessageBox.Show(
                            "Please select a valid license file.",
                            CToolDetails.ToolTitle,
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                        return;
                    }

                    activated = m.ActivateLicense(filePath, out err);
                }

                if (!activated)
                {
                    // Shows the controller's error text, or a generic message when err comes back
                    // blank.
                    MessageBox.Show(
                        string.IsNullOrWhiteSpace(err)
                        ? "License activation failed."
                        : err,
                        CToolDetails.ToolTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);

                    return;
                }

                MessageBox.Show(
                    "License activated successfully",
                    CToolDetails.ToolTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);

                // Prefers the concrete MainWindow so it refreshes its own status. If the main
                // window is another type or null, the view model singleton is updated instead, and
                // nothing happens when Instance is also null.
                if (Application.Current.MainWindow is MainWindow mainWindow)
                {
                    mainWindow.RefreshLicenseStatus();
                }
                else
                {
                    MainViewModel.Instance?.SetVersionStatus(
                        ToolVersion.Licensed);
                }

                // Closing only after success lets the user correct input and retry.
                Close();
            }
            catch (Exception ex)
            {
                // Exceptions from the controller or file check are shown here instead of
                // propagating, and the dialog stays open.
                MessageBox.Show(
                    ex.Message,
                    CToolDetails.ToolTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void BrowseLicenseFile_Click(object sender, RoutedEventArgs e)
        {
            // .lic files are listed first so they are the default filter, with an all-files
            // fallback.
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "License Files (*.lic)|*.lic|All Files (*.*)|*.*",
                Title = "Select License File"
            };

            // ShowDialog returns false or null on cancel, which leaves the previous path in place.
            if (dlg.ShowDialog() == true)
            {
                LicenseFilePathTextBox.Text = dlg.FileName;
            }
        }

        /// <summary>
        /// Builds a one-entry request list for this tool's module with perpetual pricing. It then
        /// asks the controller to write a request file and shows the returned path.
        /// </summary>
        private void GenerateFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var cLicController = new LicenseController(CToolDetails.ToolId, CToolDetails.ToolName);


                SubscriptionRequestModel subscriptionRequestModelProd = new SubscriptionRequestModel
                {
                    ModuleIndex = CToolDetails.ModuleId,
                    ModelName = CToolDetails.ModuleName,
                    pricingType = PricingType.Perpetual,
                };
                List<SubscriptionRequestModel> subscriptionRequestModelList = new List<SubscriptionRequestModel>();
                subscriptionRequestModelList.Add(subscriptionRequestModelProd);

                string filePath = cLicController.GenerateCustomLicenceRequest(subscriptionRequestModelList);
                MessageBox.Show("Please share this file wihe our support team: " + filePath, CToolDetails.ToolTitle, MessageBoxButton.OK, MessageBoxImage.Information);

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Offline mode locks the key box and enables Browse, so a path arrives only through the
        /// file dialog. The null checks cover the handler running during InitializeComponent,
        /// before later named controls are assigned.
        /// </summary>
        private void radiobuttonOffline_Checked(object sender, RoutedEventArgs e)
        {
            if (this.radiobuttonOffline.IsChecked == true)
            {
                if (tbLicenseKey != null) tbLicenseKey.IsReadOnly = true;

                if (LicenseFilePathTextBox != null) LicenseFilePathTextBox.IsReadOnly = true;
                if (btnBrowseLicenseFile != null) btnBrowseLicenseFile.IsEnabled = true;
            }
        }

        /// <summary>
        /// Online mode reverses this: the key becomes editable and Browse is disabled, while the
        /// path box stays read-only.
        /// </summary>
        private void radiobuttonOnline_Checked(object sender, RoutedEventArgs e)
        {
            if (this.radiobuttonOnline.IsChecked == true)
            {
                if (tbLicenseKey != null) tbLicenseKey.IsReadOnly = false;

                if (LicenseFilePathTextBox != null) LicenseFilePathTextBox.IsReadOnly = true;
                if (btnBrowseLicenseFile != null) btnBrowseLicenseFile.IsEnabled = false;
            }
        }
    }
}
