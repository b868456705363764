/*
 * Backs the start screen where the user builds a list of PDF files, picks split or merge, and
 * moves on to the page view. Files arrive through the add-files and add-folder commands. Each file
 * passes a duplicate-path check, an Aspose.Pdf open test and, when encrypted, a password prompt
 * before it joins PdfFiles and gets a selection listener. The select-all flag and each file's
 * IsSelected keep each other in step through a shared re-entry guard. The next command hands the
 * ticked files that still exist on disk, with the chosen mode, to a new ViewPageViewModel that it
 * installs on MainViewModel.Instance.
 */
using LicenseApi;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using PDF_Split_and_Merge.Models;
using PstSplit.Core;
using PstSplit.loggers;
using PstSplit.ToolDetails;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;


namespace PstSplit.ViewModels
{
    public class HomeViewModel : ViewModelBase
    {

        /// <summary>
        /// Replaced by a fresh collection in the constructor, and the CollectionChanged handler is
        /// attached to that second instance, so swapping the collection later would stop
        /// IsFilesEmpty and command refreshes.
        /// </summary>
        public ObservableCollection<PdfFile> PdfFiles { get; set; } = new ObservableCollection<PdfFile>();


        //<summary>
        //Setting property
        //</summary>

        #region Setting property
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string? propertyName = null)
        {
            // Equal values return false without raising PropertyChanged. Setters that do extra
            // work on a true result (preview loading, select-all fan-out, split/merge exclusion)
            // therefore act only on real changes, and their calls into each other stop after one
            // round.
            if (Equals(storage, value))
                return false;

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }


        PdfFile _selectedPdf;
        /// <summary>
        /// Changing the selection refreshes PreviewFile through LoadPreview; the add commands set
        /// it to the first file added while nothing is selected.
        /// </summary>
        public PdfFile SelectedPdf
        {
            get { return _selectedPdf; }
            set
            {
                if (SetProperty(ref _selectedPdf, value))
                {
                    LoadPreview();
                }
            }
        }

        string _previewFile;
        public string PreviewFile
        {
            get { return _previewFile; }
            set { SetProperty(ref _previewFile, value); }
        }


        /// <summary>
        /// Computed on each read; views learn of changes because the collection's CollectionChanged
        /// handler raises PropertyChanged for this name.
        /// </summary>
        public bool IsFilesEmpty
        {
            get
            {
                return PdfFiles == null || PdfFiles.Count == 0;
            }
        }


        #endregion

        #region Commands

        public Dictionary<string, bool> m_dictForFolderSelection = new Dictionary<string, bool>();

        /// <summary>
        /// Re-entry guard shared by RefreshIsAllSelected and the IsAllSelected setter. Ticking
        /// select-all sets it while each file's IsSelected changes, so the per-file listeners
        /// return early instead of recomputing mid-loop. A single file change sets it while the
        /// flag is recomputed, so the setter does not push that value back onto every file.
        /// </summary>
        private bool _isUpdatingSelection = false;
        public RelayCommand AddFilesCommand { get; set; }
        public RelayCommand AddFolderCommand { get; set; }
        public RelayCommand RemoveCommand { get; set; }
        public RelayCommand RemoveAllCommand { get; set; }
        public RelayCommand NextCommand { get; set; }


        bool _isAllSelected;

        bool _isMergeSelected;

        /// <summary>
        /// Split is the starting mode; IsSplitSelected and IsMergeSelected clear each other when
        /// set true.
        /// </summary>
        bool _isSplitSelected = true;

        bool _skipAttachment;

        #endregion

        //<summary>
        //Add pdf file: Add a file to listview
        //Add Folder:   Add all pdf file with in a folder to list-view
        //</summary>
        /// <summary>
        ///Constructor for HomeViewModel
        /// </summary>

        #region Constructor
        public HomeViewModel()
        {

            PdfFiles = new ObservableCollection<PdfFile>();

            // Checks each chosen file in order: a case-insensitive duplicate-path check, then the
            // Aspose open test, then a password prompt if the file is encrypted. A failure at any
            // step skips only that file.
            AddFilesCommand = new RelayCommand((o) =>
            {
                try
                {
                    OpenFileDialog d = new OpenFileDialog();
                    d.Title = "Select PDF Files";
                    d.Filter = "PDF Files (*.pdf)|*.pdf";
                    d.Multiselect = true;
                    if (d.ShowDialog() == true)
                    {
                        foreach (var fileName in d.FileNames)
                        {
                            try
                            {
                                // Duplicates are compared by full path ignoring case, reported
                                // with one message per file and never added twice.
                                if (PdfFiles.Any(x => x.Path.Equals(fileName, StringComparison.OrdinalIgnoreCase)))
                                {
                                    MessageBox.Show(
                                        "This PDF file is already added:\n" + Path.GetFileName(fileName),
                                        CToolDetails.ToolTitle,
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Information);

                                    continue;
                                }
                                FileInfo f = new FileInfo(fileName);
                                // New files start unticked, so adding one to a fully ticked list
                                // turns IsAllSelected off through RefreshIsAllSelected.
                                var newFile = new PdfFile
                                {
                                    FileName = f.Name,
                                    Path = fileName,
                                    Size = FormatFileSize(f.Length),
                                    IsSelected = false
                                };
                                if (!IsValidPdfFile(fileName))
                                {
                                    MessageBox.Show(
                                        "This PDF file is corrupted or open in another platform:\n" + Path.GetFileName(fileName),
                                        CToolDetails.ToolTitle,
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Warning);

                                    continue;
                                }
                                // Encrypted files pass IsValidPdfFile, so the password is asked
                                // for here. Cancelling the prompt drops the file, and an accepted
                                // password is stored on the file model.
                                if (!TryOpenPdf(fileName, out string password))
                                {
                                    continue;
                                }
                                newFile.Password = password;


                                PdfFiles.Add(newFile);
                                // Only a file added while nothing is selected becomes SelectedPdf,
                                // which loads its preview.
                                if (SelectedPdf == null)
                                {
                                    SelectedPdf = newFile;
                                }
                                // Subscribing after the add lets later ticks of this file update
                                // the select-all flag.
                                SubscribeFileSelection(newFile);
                                RefreshIsAllSelected();
                            }
                            catch (Exception ex)
                            {
                                // Per-file catch: an error such as one from FileInfo, or an Aspose
                                // failure other than a wrong password, is logged and the loop
                                // moves to the next file.
                                CLogger.GetObject().WriteLog(ex.Message);
                                continue;
                            }
                        }

                    }
                }
                catch (Exception ie)
                {
                    // Reached only for failures outside the per-file loop, such as those raised by
                    // the dialog itself.
                    CLogger.GetObject().WriteLog(ie.Message);
                    MessageBox.Show(
                        "Unable to read PDF file. It may be corrupted or already open.",
                        CToolDetails.ToolTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);

                }
            });

            // Same pipeline as AddFilesCommand, but the validity test comes first and duplicates
            // are skipped without a message.
            AddFolderCommand = new RelayCommand((o) =>
            {
                try
                {
                    OpenFolderDialog dialog = new OpenFolderDialog();
                    if (dialog.ShowDialog() == true)
                    {

                        // Searches subfolders too; an unreadable subfolder is skipped, and hidden
                        // files are kept as before.
                        var files = Directory.GetFiles(dialog.FolderName, "*.pdf",
                            new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true, AttributesToSkip = 0 });
                        foreach (var fileName in files)
                        {
                            try
                            {
                                if (!IsValidPdfFile(fileName))
                                {
                                    MessageBox.Show(
                                        "This PDF file is corrupted or open in another platform:\n" + Path.GetFileName(fileName),
                                        CToolDetails.ToolTitle,
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Warning);

                                    continue;
                                }
                                if (PdfFiles.Any(x => x.Path.Equals(fileName, StringComparison.OrdinalIgnoreCase)))
                                    continue;
                                var f = new FileInfo(fileName);
                                var newFile = new PdfFile
                                {
                                    FileName = f.Name,
                                    Path = fileName,
                                    Size = FormatFileSize(f.Length),
                                    IsSelected = false
                                };
                                if (!TryOpenPdf(fileName, out string password))
                                {
                                    continue;
                                }
                                newFile.Password = password;
                                PdfFiles.Add(newFile);
                                if (SelectedPdf == null)
                                {
                                    SelectedPdf = newFile;
                                }
                                SubscribeFileSelection(newFile);
                                RefreshIsAllSelected();
                            }
                            catch (Exception ex)
                            {
                                CLogger.GetObject().WriteLog(ex.Message);
                                continue;
                            }
                        }
                    }
                }
                catch (Exception ie)
                {
                    CLogger.GetObject().WriteLog(ie.Message);
                    MessageBox.Show(
                        "Unable to read PDF files from folder.",
                        CToolDetails.ToolTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);

                }



            });


            // Enabled only while at least one file is ticked.
            RemoveCommand = new RelayCommand((o) =>
            {
                Remove();
            }, (o) => PdfFiles.Any(x => x.IsSelected));

            // Enabled while the list holds any file; the CollectionChanged handler calls
            // InvalidateRequerySuggested so WPF re-reads both conditions after adds and removals.
            RemoveAllCommand = new RelayCommand((o) =>
            {
                RemoveAll();
            }, (o) => PdfFiles.Any());
            NextCommand = new RelayCommand((o) =>
            {
                try
                {
                    // Ticked files that have since been deleted or moved on disk are dropped
                    // without notice, and the counts below use what remains. Example: three ticked
                    // files with one deleted leave two, which is enough for merge.
                    var checkedFiles = PdfFiles
                        .Where(x => x.IsSelected)
                        .Where(x => File.Exists(x.Path))
                        .ToList();

                    if (checkedFiles.Count == 0)
                    {
                        MessageBox.Show(
                            "Please select at least one PDF.",
                            CToolDetails.ToolTitle,
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                        return;
                    }

                    // Split accepts a single file; merge needs two or more of the remaining files.
                    if (IsMergeSelected && checkedFiles.Count < 2)
                    {
                        MessageBox.Show(
                            "Merge requires at least two PDF files.",
                            CToolDetails.ToolTitle,
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);

                        return;
                    }
                    // The new page receives the mode flags and attachment choice as plain values
                    // taken now, so later changes on this screen do not reach it.
                    var page = new ViewPageViewModel(checkedFiles);
                    page.Split = IsSplitSelected;
                    page.Merge = IsMergeSelected;
                    page.SkipAttachment = SkipAttachment;

                    // Relies on MainViewModel having set Instance, which its constructor does
                    // before creating this view model.
                    MainViewModel.Instance.ViewPage = page;
                    MainViewModel.Instance.CurrentView = page;
                }
                catch (Exception ie)
                {
                    CLogger.GetObject().WriteLog(ie.Message);
                    MessageBox.Show(ie.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            );

            // Raised on every add, remove and clear, including the reset that Clear produces.
            PdfFiles.CollectionChanged += (s, e) =>
            {
                OnPropertyChanged(nameof(IsFilesEmpty));
                CommandManager.InvalidateRequerySuggested();
            };
        }
        #endregion



        #region Command
        private void Remove()
        {
            try
            {
                // ToList snapshots the ticked files first, because removing from PdfFiles while
                // enumerating the live query would throw.
                var items = PdfFiles.Where(x => x.IsSelected).ToList();
                foreach (var item in items)
                {
                    PdfFiles.Remove(item);
                }
                // A removed selection is cleared, so the next file added becomes the selection.
                if (items.Contains(SelectedPdf))
                    SelectedPdf = null;
                // After every ticked file is removed, no remaining file is ticked, so this sets
                // IsAllSelected to false whether or not any files remain.
                RefreshIsAllSelected();

            }
            catch (Exception ex)
            {
                CLogger.GetObject().WriteLog(ex.Message);
            }


        }
        private void RemoveAll()
        {
            try
            {
                // Nothing changes unless the user answers Yes.
                MessageBoxResult dr = MessageBox.Show("Do you want to remove all PDF files?", CToolDetails.ToolTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (dr == MessageBoxResult.Yes)
                {
                    PdfFiles.Clear();
                    SelectedPdf = null;
                    // The list is already empty, so the setter's loop touches no file and only the
                    // flag is cleared.
                    IsAllSelected = false;
                }
            }
            catch (Exception ex)
            {
                CLogger.GetObject().WriteLog(ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Divides by 1024 per step and stops at the first unit below 1024, printing up to two
        /// decimals in the current culture. Example: 1023 gives "1023 Bytes", 1536 gives 1536/1024
        /// = 1.5, shown as "1.5 KB", and 5,242,880 gives "5 MB". Sizes of 1024 TB or more stay in
        /// TB.
        /// </summary>
        internal static string FormatFileSize(long bytes)
        {
            if (bytes < 1024)
                return $"{bytes} Bytes";

            double kb = bytes / 1024.0;
            if (kb < 1024)
                return $"{kb:0.##} KB";

            double mb = kb / 1024.0;
            if (mb < 1024)
                return $"{mb:0.##} MB";

            double gb = mb / 1024.0;
            if (gb < 1024)
                return $"{gb:0.##} GB";

            double tb = gb / 1024.0;
            return $"{tb:0.##} TB";
        }

        /// <summary>
        /// Returns true with an empty password when the file opens as is. On a wrong-password error
        /// it prompts until a password opens the file, which is returned through password. Blank
        /// input or cancel returns false, and a wrong entry shows a warning and prompts again.
        /// Errors other than a wrong password propagate to the caller's per-file catch.
        /// </summary>
        bool TryOpenPdf(string filePath, out string password)
        {
            password = "";

            try
            {
                using var doc = new Aspose.Pdf.Document(filePath);
                return true;
            }
            catch (Aspose.Pdf.InvalidPasswordException)
            {
                while (true)
                {
                    string inputPassword = Microsoft.VisualBasic.Interaction.InputBox(
                        $"'{Path.GetFileName(filePath)}' is password protected.\n\nEnter PDF password:",
                        CToolDetails.ToolTitle,
                        "");

                    // InputBox yields an empty string on Cancel, so cancel and blank input both
                    // end the loop, and a password made only of spaces cannot be accepted.
                    if (string.IsNullOrWhiteSpace(inputPassword))
                        return false;

                    try
                    {
                        using var doc = new Aspose.Pdf.Document(filePath, inputPassword);
                        password = inputPassword;
                        return true;
                    }
                    catch (Aspose.Pdf.InvalidPasswordException)
                    {
                        MessageBox.Show(
                            "Incorrect password.",
                            CToolDetails.ToolTitle,
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                    }
                }
            }
        }
        /// <summary>
        /// PreviewFile holds the selected file's path, or an empty string when nothing is selected.
        /// </summary>
        void LoadPreview()
        {
            if (SelectedPdf == null)
            {
                PreviewFile = "";
                return;
            }

            PreviewFile = SelectedPdf.Path;
        }

        private void RefreshIsAllSelected()
        {
            if (_isUpdatingSelection)
                return;

            _isUpdatingSelection = true;

            // An empty list gives false, since All alone would return true for no items.
            IsAllSelected = PdfFiles.Count > 0 &&
                            PdfFiles.All(f => f.IsSelected);

            _isUpdatingSelection = false;
        }

        private void SubscribeFileSelection(PdfFile fileItem)
        {
            try
            {
                if (fileItem == null)
                    return;
                // Only IsSelected changes matter here; other property changes on the file are
                // ignored.
                fileItem.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(PdfFile.IsSelected))
                    {
                        RefreshIsAllSelected();
                    }
                };
            }
            catch (Exception ex)
            {
                CLogger.GetObject().WriteLog(ex.Message);
            }
        }
        /// <summary>
        /// Setting the flag pushes the same value onto every file, unless the change came from
        /// RefreshIsAllSelected. In that case the guard is already set and the files are left as
        /// they are.
        /// </summary>
        public bool IsAllSelected
        {
            get => _isAllSelected;
            set
            {
                if (SetProperty(ref _isAllSelected, value))
                {
                    if (_isUpdatingSelection)
                        return;

                    _isUpdatingSelection = true;
                    foreach (var file in PdfFiles)
                    {
                        file.IsSelected = value;
                    }
                    _isUpdatingSelection = false;
                }
            }
        }
        /// <summary>
        /// Returns true for a file Aspose.Pdf opens with at least one page, and also for an
        /// encrypted file, leaving the password to TryOpenPdf. A zero-page document, a format error
        /// or any other failure returns false.
        /// </summary>
        bool IsValidPdfFile(string filePath)
        {
            try
            {
                using var doc = new Aspose.Pdf.Document(filePath);

                if (doc.Pages.Count > 0)
                    return true;

                return false;
            }
            catch (Aspose.Pdf.InvalidPasswordException)
            {
                // Valid PDF but encrypted
                return true;
            }
            catch (Aspose.Pdf.InvalidPdfFileFormatException)
            {
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Setting either mode true clears the other, while setting one false leaves the other
        /// unchanged, so both can be false. Example: IsMergeSelected = true sets IsSplitSelected =
        /// false, whose setter sees false and stops there.
        /// </summary>
        public bool IsSplitSelected
        {
            get => _isSplitSelected;
            set
            {
                if (SetProperty(ref _isSplitSelected, value))
                {
                    if (value)
                        IsMergeSelected = false;
                }
            }
        }

        public bool IsMergeSelected
        {
            get => _isMergeSelected;
            set
            {
                if (SetProperty(ref _isMergeSelected, value))
                {
                    if (value)
                        IsSplitSelected = false;
                }
            }
        }

        /// <summary>
        /// Copied into the page view model by NextCommand.
        /// </summary>
        public bool SkipAttachment
        {
            get
            {
                return _skipAttachment;
            }
            set
            {
                SetProperty(ref _skipAttachment, value);
            }
        }
    }
}
