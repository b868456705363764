/*
 * Main window code-behind that ties the interface to the license library. At startup, and again
 * after each activation dialog closes, RefreshLicenseStatus asks a LicenseController for the
 * current status. It shows or hides the Activate and Buy buttons to match and passes the status to
 * the shared MainViewModel, if one exists. The other handlers open product, contact or help links
 * in the system's default handler, build an offline license request, and ask the user to confirm
 * before the window closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LicenseApi;
using PstSplit.ToolDetails;
using PstSplit.ViewModels;
using PstSplit.Views;

namespace PstSplit;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        // The title comes from the shared tool-details constants, so the window and the About
        // dialog show the same title.
        Title = CToolDetails.ToolTitle;

        // Runs in the constructor, after InitializeComponent, because it reads and changes the
        // named buttons created there.
        RefreshLicenseStatus();
    }
    #region Check license
    /// <summary>
    /// Picks one of three branches: License hides both purchase buttons, Trial shows them, and any
    /// other status is treated as expired and shows them too.
    /// </summary>
    public void RefreshLicenseStatus()
    {
        var controller = new LicenseController(CToolDetails.ToolId, CToolDetails.ToolName);
        var status = controller.GetLicenceStatus(150000);
        //License
        if (status == ToolVersion.License)
        {
            btnActivate.Visibility = Visibility.Collapsed;
            btnBuynow.Visibility = Visibility.Collapsed;
            // The null-conditional call skips the view-model update when no MainViewModel instance
            // exists yet, while the button visibility still changes.
            PstSplit.ViewModels.MainViewModel.Instance?.SetVersionStatus(ToolVersion.License);
        }
        //Trial
        else if (status == ToolVersion.Trial)
        {
            btnActivate.Visibility = Visibility.Visible;
            btnBuynow.Visibility = Visibility.Visible;
            PstSplit.ViewModels.MainViewModel.Instance?.SetVersionStatus(ToolVersion.Trial);
        }
        //ModelExpired
        else
        {
            btnActivate.Visibility = Visibility.Visible;
            btnBuynow.Visibility = Visibility.Visible;
            PstSplit.ViewModels.MainViewModel.Instance?.SetVersionStatus(ToolVersion.ModelExpired);
        }
    }
#endregion

    #region Buy Now event
    private void HelpButton_Click(object sender, RoutedEventArgs e)
    {
        HelpPopup.IsOpen = true;
    }
    private void Button_Click(object sender, RoutedEventArgs e)
    {
        string url = "https://pdftools.example/products/pdf-split/buy-online";
        // UseShellExecute is set to true so the URL is opened by the system's default handler,
        // normally the browser, rather than run as a program.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = url,
            UseShellExecute = true
        });
    }

    #endregion
    #region Contact us
    private void Contact_Click(object sender, RoutedEventArgs e)
    {
        string url = CToolDetails.ContactLink;
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = url,
            UseShellExecute = true
        });
    }
    #endregion
    #region How to work
    private void HowtoWork_Click(object sender, RoutedEventArgs e)
    {
        string url = CToolDetails.HomeMainLink;
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = url,
            UseShellExecute = true
        });
    }
    #endregion
    #region Generate Request File 

    /// <summary>
    /// Builds a one-entry perpetual-pricing subscription request for this tool's module and shows
    /// the text from GenerateCustomLicenceRequest in a message box for the user to send to support.
    /// </summary>
    private void btnGenerateRequestFile_Click(object sender, RoutedEventArgs e)
    {
        LicenseController licenseController = new LicenseController(CToolDetails.ToolId, CToolDetails.ToolName);
        var subsReq = new SubscriptionRequestModel()
        {
            ModuleIndex = CToolDetails.ModuleId,
            ModelName = CToolDetails.ModuleName,
            pricingType = PricingType.Perpetual
        };

        var lstSubsReq = new List<SubscriptionRequestModel>();
        lstSubsReq.Add(subsReq);
        var reqtext = licenseController.GenerateCustomLicenceRequest(lstSubsReq);
        MessageBox.Show("Send this file to support@pdftools.example. \n" + reqtext, CToolDetails.ToolTitle, MessageBoxButton.OK, MessageBoxImage.Information);
    }

    #endregion
    #region Buy online
    /// <summary>
    /// Shows the license dialog modally. ShowDialog blocks until the dialog closes, so the refresh
    /// that follows sees any activation made there. If the dialog throws, the exception is dropped
    /// and no refresh happens.
    /// </summary>
    private void btnActivate_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            license license = new license
            {
                Owner = this
            };
            license.ShowDialog();
            RefreshLicenseStatus();
        }
        catch (Exception)
        {
        }
    }
    #endregion
    #region Activate
    /// <summary>
    /// Does the same as btnActivate_Click and is wired to a second button.
    /// </summary>
    private void btnActive_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            license license = new license
            {
                Owner = this
            };
            license.ShowDialog();
            RefreshLicenseStatus();
        }
        catch (Exception)
        {
        }
    }
    private void btnbuy_Click(object sender, RoutedEventArgs e)
    {
        string url = CToolDetails.BuyNowLink;
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = url,
            UseShellExecute = true
        });
    }
    /// <summary>
    /// Answering No sets Cancel, which keeps the window open; if showing the prompt throws, the
    /// exception is dropped and the window closes.
    /// </summary>
    private void MainWindow1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        try
        {
            MessageBoxResult result = MessageBox.Show("Are you sure you want to exit from the Application?", CToolDetails.ToolTitle, MessageBoxButton.YesNo, MessageBoxImage.Information);


            if (result == MessageBoxResult.No)
            {
                e.Cancel = true;
            }

        }
        catch (Exception)
        {
        }
    }
}
#endregion
