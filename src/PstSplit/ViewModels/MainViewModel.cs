/*
 * Holds the window's current view and the page view models, and shows the licence status text and
 * colour. Construction publishes the object as Instance, builds the home page as the first view
 * and loads the Aspose licence for both the Email and Pdf libraries. HomeViewModel later reaches
 * this object through Instance to switch to the page view.
 */
using LicenseApi;
using Microsoft.Win32;
using PDF_Split_and_Merge.Models;
using PstSplit.Core;
using PstSplit.loggers;
using PstSplit.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace PstSplit.ViewModels
{
    public class MainViewModel : ViewModelBase
    {

        /// <summary>
        /// Set by each constructor call, so it points at the most recently built instance;
        /// HomeViewModel uses it to switch views.
        /// </summary>
        public static MainViewModel Instance { get; private set; }

        //<summary>
        //Navigation Commands
        //</summary>

        #region Navigation Commands

        public RelayCommand NavigateCommand { get; set; }
        public RelayCommand NextCommand { get; set; }
        public RelayCommand BackCommand { get; set; }
        public RelayCommand AboutCommand { get; set; }

        #endregion

        #region Properties
        private object _currentView;
        private int _currentIndex;
        private List<object> _pages;
        /// <summary>
        /// The setter raises PropertyChanged even when the same view is assigned again.
        /// </summary>
        public object CurrentView
        {
            get => _currentView;
            set
            {
                _currentView = value;
                OnPropertyChanged(nameof(CurrentView));
            }
        }

        #endregion
        #region Command
        /// <summary>
        /// Shows the about window modally, owned by the main window so it stays above it and has no
        /// taskbar entry.
        /// </summary>
        private void About(object parameter)
        {
            aboutus dialog = new aboutus();
            dialog.Owner = Application.Current.MainWindow;
            dialog.ShowInTaskbar = false;
            dialog.ShowDialog();
        }
        public HomeViewModel HomePage { get; private set; }
        public ViewPageViewModel ViewPage { get; set; }
        public MainViewModel()
        {
            // Set before HomePage is built, so Instance is already available when any page command
            // runs.
            Instance = this;

            HomePage = new HomeViewModel();

            _currentIndex = 0;
            CurrentView = HomePage;

            AboutCommand = new RelayCommand(About);
            setAsposeLic();
        }
        void setAsposeLic()
        {
            try
            {
                // The same licence text is turned into two separate streams, one per library,
                // since each SetLicense reads its own stream. Failures are logged and swallowed,
                // so construction completes even without a licence.
                string licenseText = Lib.AsposeLicense.Get();
                new Aspose.Email.License().SetLicense(new MemoryStream(Encoding.UTF8.GetBytes(licenseText)));
                using (var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(licenseText)))
                {
                    new Aspose.Pdf.License().SetLicense(memoryStream);
                }
            }
            catch (Exception ex)
            {
                CLogger.GetObject().WriteLog(ex.Message);
            }
        }
        private string? _versionStatusText;
        public string? VersionStatusText
        {
            get => _versionStatusText;
            set
            {
                _versionStatusText = value;
                OnPropertyChanged(nameof(VersionStatusText));
            }
        }

        private Brush? _versionStatusBrush;
        public Brush? VersionStatusBrush
        {
            get => _versionStatusBrush;
            set
            {
                _versionStatusBrush = value;
                OnPropertyChanged(nameof(VersionStatusBrush));
            }
        }
        /// <summary>
        /// Any value other than Professional or Expire falls through to the demo text in red.
        /// </summary>
        public void SetVersionStatus(ToolVersion toolVersion)
        {
            if (toolVersion == ToolVersion.Professional)
            {
                VersionStatusText = "You are using Professional Version.";
                VersionStatusBrush = Brushes.Green;
            }
            else if (toolVersion == ToolVersion.Expire)
            {
                VersionStatusText = "Your license has expired.";
                VersionStatusBrush = Brushes.Blue;
            }
            else
            {
                VersionStatusText = "You are using Demo Version.";
                VersionStatusBrush = Brushes.Red;
            }
        }
        #endregion
    }
}
