/*
 * Backs the page where the user chooses how the selected PDFs are split or merged and where output
 * goes: bound properties hold mode flags and raw text, and three commands act on them. Next runs
 * ValidateInputs and then ValidateDestination, and each stops at the first problem with a message
 * box. It then turns the flags into SplitOptions and MergeOptions and shows a new
 * SplittingViewModel through the MainViewModel singleton. Browse sets DestinationPath from a
 * folder dialog in new-PDF mode, and otherwise sets ExistingPdfPath and DestinationPath from a PDF
 * file dialog. CreateNewPdf and MergeExistingPdf each clear the other when set to true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using PDF_Split_and_Merge.Models;
using PstSplit.Core;
using PstSplit.loggers;
using PstSplit.ToolDetails;
using Microsoft.Win32;
using System.Windows;

namespace PstSplit.ViewModels
{
    public class ViewPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the same list reference as SelectedFiles; Next passes this field to
        /// SplittingViewModel, so changes made through either are seen by both.
        /// </summary>
        private readonly List<PdfFile> _selectedFiles;

        /// <summary>
        /// These properties raise no change notification, so views bound before a replacement keep
        /// the old command.
        /// </summary>
        public RelayCommand BackCommand { get; set; }
        public RelayCommand NextCommand { get; set; }
        public RelayCommand BrowseCommand { get; set; }

        public List<PdfFile> SelectedFiles { get; }

        /// <summary>
        /// Passed with the files to SplittingViewModel by Next; the same collection instance is
        /// handed over, not a copy.
        /// </summary>
        public ObservableCollection<SourceNode> Nodes { get; set; } = new ObservableCollection<SourceNode>();

        /// <summary>
        /// Split starts on and Merge off; the constructor sets the same values again, which raises
        /// nothing because SetProperty skips equal values.
        /// </summary>
        private bool _split = true;
        public bool Split
        {
            get => _split;
            set => SetProperty(ref _split, value);
        }

        private bool _merge;
        public bool Merge
        {
            get => _merge;
            set => SetProperty(ref _merge, value);
        }

        /// <summary>
        /// Forwarded to SplittingViewModel as is; no check here reads it.
        /// </summary>
        private bool _skipAttachment;
        public bool SkipAttachment
        {
            get => _skipAttachment;
            set => SetProperty(ref _skipAttachment, value);
        }

        private string _destinationPath = string.Empty;
        public string DestinationPath
        {
            get => _destinationPath;
            // Raises PropertyChanged on every assignment, even of an equal value, unlike the
            // SetProperty-based properties.
            set
            {
                _destinationPath = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Filled by Browse with the chosen PDF's path and emptied when CreateNewPdf becomes true.
        /// </summary>
        private string _existingPdfPath = string.Empty;
        public string ExistingPdfPath
        {
            get => _existingPdfPath;
            set => SetProperty(ref _existingPdfPath, value);
        }

        /// <summary>
        /// Split by page is on by default. These flags are independent bools: GetSplitOptions tests
        /// them in declaration order and takes the first true one, while ValidateInputs checks
        /// every one that is true.
        /// </summary>
        private bool _isSplitByPage = true;
        public bool IsSplitByPage
        {
            get => _isSplitByPage;
            set => SetProperty(ref _isSplitByPage, value);
        }

        private bool _isSplitByMultiplePages;
        public bool IsSplitByMultiplePages
        {
            get => _isSplitByMultiplePages;
            set => SetProperty(ref _isSplitByMultiplePages, value);
        }

        private bool _isSplitByPageRange;
        public bool IsSplitByPageRange
        {
            get => _isSplitByPageRange;
            set => SetProperty(ref _isSplitByPageRange, value);
        }

        private bool _isSplitByMultipleRange;
        public bool IsSplitByMultipleRange
        {
            get => _isSplitByMultipleRange;
            set => SetProperty(ref _isSplitByMultipleRange, value);
        }

        private bool _isSplitBySize;
        public bool IsSplitBySize
        {
            get => _isSplitBySize;
            set => SetProperty(ref _isSplitBySize, value);
        }

        private bool _isSplitEachPage;
        public bool IsSplitEachPage
        {
            get => _isSplitEachPage;
            set => SetProperty(ref _isSplitEachPage, value);
        }

        private bool _isSplitOddPages;
        public bool IsSplitOddPages
        {
            get => _isSplitOddPages;
            set => SetProperty(ref _isSplitOddPages, value);
        }

        private bool _isSplitEvenPages;
        public bool IsSplitEvenPages
        {
            get => _isSplitEvenPages;
            set => SetProperty(ref _isSplitEvenPages, value);
        }

        /// <summary>
        /// Holds raw text from the view. Only PageNumber, SplitSize and MergeSplitSize are parsed
        /// in this class; the list and range strings travel on as typed.
        /// </summary>
        private string _pageNumber = "";
        public string PageNumber
        {
            get => _pageNumber;
            set => SetProperty(ref _pageNumber, value);
        }

        private string _multiplePages = "";
        public string MultiplePages
        {
            get => _multiplePages;
            set => SetProperty(ref _multiplePages, value);
        }

        private string _pageRange = "";
        public string PageRange
        {
            get => _pageRange;
            set => SetProperty(ref _pageRange, value);
        }

        private string _multipleRanges = "";
        public string MultipleRanges
        {
            get => _multipleRanges;
            set => SetProperty(ref _multipleRanges, value);
        }

        /// <summary>
        /// Must parse as a long of at least 1 when split by size is on; for example "2.5" and "0"
        /// are rejected.
        /// </summary>
        private string _splitSize = "";
        public string SplitSize
        {
            get => _splitSize;
            set => SetProperty(ref _splitSize, value);
        }

        private bool _isMergeBySize;
        public bool IsMergeBySize
        {
            get => _isMergeBySize;
            set => SetProperty(ref _isMergeBySize, value);
        }

        private string _mergeSplitSize = "";
        public string MergeSplitSize
        {
            get => _mergeSplitSize;
            set => SetProperty(ref _mergeSplitSize, value);
        }

        /// <summary>
        /// Starts at MB and is copied into MergeOptions without any check.
        /// </summary>
        private string _mergeSplitSizeUnit = "MB";
        public string MergeSplitSizeUnit
        {
            get => _mergeSplitSizeUnit;
            set => SetProperty(ref _mergeSplitSizeUnit, value);
        }

        private bool _isMergeByPageRange;
        public bool IsMergeByPageRange
        {
            get => _isMergeByPageRange;
            set => SetProperty(ref _isMergeByPageRange, value);
        }

        private string _mergePageRange = "";
        public string MergePageRange
        {
            get => _mergePageRange;
            set => SetProperty(ref _mergePageRange, value);
        }

        /// <summary>
        /// New-PDF output is the default, so a fresh instance starts with DestinationPath at the
        /// Desktop.
        /// </summary>
        private bool _createNewPdf = true;

        public bool CreateNewPdf
        {
            get => _createNewPdf;
            set
            {
                // SetProperty returns false for an equal value, so the dependent notifications and
                // resets below run only on a real change.
                if (SetProperty(ref _createNewPdf, value))
                {
                    // IsCreateNewPdf and IsMergeExistingPdf are computed from the flags, so their
                    // changes have to be raised by hand.
                    OnPropertyChanged(nameof(IsCreateNewPdf));
                    OnPropertyChanged(nameof(IsMergeExistingPdf));

                    // Switching to a new PDF clears the existing-PDF choice and its path and
                    // points DestinationPath back at the Desktop. Setting false changes nothing
                    // else, so both flags can end up false.
                    if (value)
                    {
                        MergeExistingPdf = false;
                        ExistingPdfPath = "";
                        DestinationPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    }
                }
            }
        }

        private bool _mergeExistingPdf;

        public bool MergeExistingPdf
        {
            get => _mergeExistingPdf;
            set
            {
                if (SetProperty(ref _mergeExistingPdf, value))
                {
                    OnPropertyChanged(nameof(IsCreateNewPdf));
                    OnPropertyChanged(nameof(IsMergeExistingPdf));

                    // Choosing an existing PDF turns CreateNewPdf off and empties DestinationPath
                    // until Browse fills it with the PDF's path.
                    if (value)
                    {
                        CreateNewPdf = false;
                        DestinationPath = "";
                    }
                }
            }
        }

        /// <summary>
        /// Read-only aliases whose notifications are raised by the two flag setters.
        /// </summary>
        public bool IsCreateNewPdf => CreateNewPdf;
        public bool IsMergeExistingPdf => MergeExistingPdf;

        /// <summary>
        /// Keeps the given list as both _selectedFiles and SelectedFiles, sets the starting output
        /// paths, then builds the three commands.
        /// </summary>
        public ViewPageViewModel(List<PdfFile> selectedFiles)
        {
            _selectedFiles = selectedFiles;

            SelectedFiles = selectedFiles;

            Split = true;
            Merge = false;

            // CreateNewPdf is true from its initializer on a fresh instance, so this takes the
            // Desktop branch.
            if (CreateNewPdf)
            {
                DestinationPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
            else
            {
                DestinationPath = "";
            }

            ExistingPdfPath = "";

            // ================= BACK =================
            BackCommand = new RelayCommand(o =>
            {
                // Swaps the displayed view for the home page held by the MainViewModel singleton;
                // nothing on this page is reset.
                MainViewModel.Instance.CurrentView =
                    MainViewModel.Instance.HomePage;
            });

            // ================= NEXT =================
            NextCommand = new RelayCommand(o =>
            {
                try
                {
                    // Inputs are checked before the destination, and each check shows a message
                    // and returns at its first problem, so one click yields at most one message.
                    if (!ValidateInputs())
                        return;

                    if (!ValidateDestination())
                        return;

                    // The options are built only after both checks pass, so the TryParse calls in
                    // GetSplitOptions see text already checked for the chosen page or size mode.
                    MainViewModel.Instance.CurrentView =
                        new SplittingViewModel(
                            _selectedFiles,
                            Nodes,
                            GetSplitOptions(),
                            GetMergeOptions(),
                            DestinationPath,
                            Split,
                            Merge,
                            SkipAttachment
                        );
                }
                catch (Exception ex)
                {
                    // Any exception here, including one from building SplittingViewModel, is
                    // logged with its stack trace and shown as an error, and this page stays in
                    // place.
                    CLogger.GetObject().WriteLog(ex.ToString());

                    MessageBox.Show(
                        ex.Message,
                        CToolDetails.ToolTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error
                    );
                }
            });

            // ================= BROWSE =================
            BrowseCommand = new RelayCommand(o =>
            {
                try
                {
                    // In new-PDF mode Browse picks a folder and returns. Otherwise, including when
                    // neither output option is set, it opens the PDF file dialog.
                    if (CreateNewPdf)
                    {
                        // Starts in the current destination if that folder exists, otherwise on
                        // the Desktop.
                        OpenFolderDialog dialog = new OpenFolderDialog
                        {
                            Title = "Select Destination Folder",
                            InitialDirectory = Directory.Exists(DestinationPath)
                                ? DestinationPath
                                : Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                        };

                        // ShowDialog returns a nullable bool, so comparing with true treats cancel
                        // and null alike and leaves DestinationPath unchanged.
                        if (dialog.ShowDialog() == true)
                        {
                            string selectedPath = dialog.FolderName;

                            // A rejected folder shows a message and keeps the previous
                            // DestinationPath.
                            if (IsInvalidDestinationPath(selectedPath, true))
                            {
                                MessageBox.Show(
                                    "Invalid destination folder.",
                                    CToolDetails.ToolTitle,
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Information
                                );

                                return;
                            }

                            DestinationPath = selectedPath;
                        }

                        return;
                    }

                    OpenFileDialog fileDialog = new OpenFileDialog
                    {
                        Title = "Select Existing PDF",
                        Filter = "PDF Files (*.pdf)|*.pdf",
                        Multiselect = false
                    };

                    // A cancelled dialog leaves both paths as they were.
                    if (fileDialog.ShowDialog() == true)
                    {
                        if (IsInvalidDestinationPath(fileDialog.FileName, false))
                        {
                            MessageBox.Show(
                                "Please select a valid PDF.",
                                CToolDetails.ToolTitle,
                                MessageBoxButton.OK,
                                MessageBoxImage.Information
                            );

                            return;
                        }

                        // Both paths take the file, so the DestinationPath that Next passes on is
                        // the PDF's own path, not a folder.
                        ExistingPdfPath = fileDialog.FileName;
                        DestinationPath = fileDialog.FileName;
                    }
                }
                catch (Exception ex)
                {
                    CLogger.GetObject().WriteLog(ex.ToString());

                    MessageBox.Show(
                        ex.Message,
                        CToolDetails.ToolTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error
                    );
                }
            });
        }

        // ================= VALIDATION =================

        private bool ValidateInputs()
        {
            // ================= SPLIT VALIDATION =================

            if (Split)
            {
                // The page number and the sizes must be whole numbers above 0; page lists and
                // ranges are checked against each file's pages when it is split.
                if (IsSplitByPage &&
                    (!int.TryParse(PageNumber, out int pageNumber) || pageNumber < 1))
                {
                    // Example: "0", "-3", "abc" and "" all reach this message, while "5" passes.
                    MessageBox.Show(
                        "Please enter page number.",
                        CToolDetails.ToolTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information
                    );

                    return false;
                }

                // Lists and ranges are only checked for being blank here, so text such as "1,3,x"
                // passes.
                if (IsSplitByMultiplePages &&
                    string.IsNullOrWhiteSpace(MultiplePages))
                {
                    MessageBox.Show(
                        "Please enter page numbers.",
                        CToolDetails.ToolTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information
                    );

                    return false;
                }

                if (IsSplitByPageRange &&
                    string.IsNullOrWhiteSpace(PageRange))
                {
                    MessageBox.Show(
                        "Please enter page range.",
                        CToolDetails.ToolTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information
                    );

                    return false;
                }

                if (IsSplitByMultipleRange &&
                    string.IsNullOrWhiteSpace(MultipleRanges))
                {
                    MessageBox.Show(
                        "Please enter page ranges.",
                        CToolDetails.ToolTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information
                    );

                    return false;
                }

                // Parsed as long; text beyond long.MaxValue or with a decimal point fails TryParse
                // and shows this message.
                if (IsSplitBySize &&
                    (!long.TryParse(SplitSize, out long splitSize) || splitSize < 1))
                {
                    MessageBox.Show(
                        "Please enter split size.",
                        CToolDetails.ToolTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information
                    );

                    return false;
                }
            }

            // ================= MERGE VALIDATION =================

            if (Merge)
            {
                // Same rule as the split size, but applied only when merging by size;
                // MergeSplitSizeUnit is not checked.
                if (IsMergeBySize &&
                    (!long.TryParse(MergeSplitSize, out long mergeSplitSize) || mergeSplitSize < 1))
                {
                    MessageBox.Show(
                        "Please enter split size.",
                        CToolDetails.ToolTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information
                    );

                    return false;
                }

                if (IsMergeByPageRange &&
                    string.IsNullOrWhiteSpace(MergePageRange))
                {
                    MessageBox.Show(
                        "Please enter merge page range.",
                        CToolDetails.ToolTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information
                    );

                    return false;
                }
            }

            // Split and Merge are checked independently, so with both on, each group must pass.
            return true;
        }

        /// <summary>
        /// Validates only the side that CreateNewPdf selects: an existing folder, or an existing
        /// file ending in .pdf.
        /// </summary>
        private bool ValidateDestination()
        {
            if (CreateNewPdf)
            {
                if (string.IsNullOrWhiteSpace(DestinationPath))
                {
                    MessageBox.Show(
                        "Please select a destination folder.",
                        CToolDetails.ToolTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information
                    );

                    return false;
                }

                if (!Directory.Exists(DestinationPath))
                {
                    MessageBox.Show(
                        "Destination folder does not exist.",
                        CToolDetails.ToolTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information
                    );

                    return false;
                }

                return true;
            }

            // Reached whenever CreateNewPdf is false, which also covers the case where
            // MergeExistingPdf is false too.
            if (string.IsNullOrWhiteSpace(ExistingPdfPath))
            {
                MessageBox.Show(
                    "Please browse and select an existing PDF.",
                    CToolDetails.ToolTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );

                return false;
            }

            if (!File.Exists(ExistingPdfPath))
            {
                MessageBox.Show(
                    "Selected PDF does not exist.",
                    CToolDetails.ToolTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );

                return false;
            }

            // The extension test ignores case, so "Report.PDF" passes; the file's contents are not
            // read.
            if (!ExistingPdfPath.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show(
                    "Please select a valid PDF file.",
                    CToolDetails.ToolTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );

                return false;
            }

            return true;
        }

        // ================= INVALID PATH CHECK =================

        private bool IsInvalidDestinationPath(string path, bool isFolder)
        {
            // The result depends only on whether path is null, empty or whitespace; isFolder does
            // not affect it, and any exception counts as invalid.
            try
            {
                if (string.IsNullOrWhiteSpace(path))
                    return true;

                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }

        private bool IsSameOrSubPath(string path, string restrictedPath)
        {
            // A blank restricted path matches nothing, which also keeps GetFullPath from being
            // called on it.
            if (string.IsNullOrWhiteSpace(restrictedPath))
                return false;

            // Both paths are made absolute and lose trailing separators, so "C:\Data\" and
            // "C:\Data" compare equal.
            path = Path.GetFullPath(path)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            restrictedPath = Path.GetFullPath(restrictedPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            // Adding a separator before StartsWith keeps siblings apart: "C:\Data2" is not inside
            // "C:\Data", while "C:\Data\x" is. The test ignores case.
            return
                string.Equals(path, restrictedPath, StringComparison.OrdinalIgnoreCase) ||
                path.StartsWith(
                    restrictedPath + Path.DirectorySeparatorChar,
                    StringComparison.OrdinalIgnoreCase
                );
        }

        // ================= SPLIT OPTIONS =================

        private SplitOptions GetSplitOptions()
        {
            // When no flag is true, the options come back with no SplitType assigned here.
            SplitOptions options = new SplitOptions();

            if (IsSplitByPage)
            {
                options.SplitType = SplitType.Page;

                // ValidateInputs has rejected anything but a page number when splitting by page.
                int.TryParse(PageNumber, out int page);

                options.PageNumber = page;
            }
            else if (IsSplitByMultiplePages)
            {
                options.SplitType = SplitType.MultiplePages;

                // List and range text is copied unchanged; no parsing happens in this class.
                options.MultiplePages = MultiplePages;
            }
            else if (IsSplitByPageRange)
            {
                options.SplitType = SplitType.PageRange;

                options.PageRange = PageRange;
            }
            else if (IsSplitByMultipleRange)
            {
                options.SplitType = SplitType.MultipleRanges;

                options.MultipleRanges = MultipleRanges;
            }
            else if (IsSplitBySize)
            {
                options.SplitType = SplitType.Size;

                // Parsed as a whole count of megabytes; ValidateInputs has rejected anything else.
                long.TryParse(SplitSize, out long mb);

                options.SizeMB = mb;
            }
            else if (IsSplitEachPage)
            {
                // The each-page, odd and even modes carry no extra value.
                options.SplitType = SplitType.EachPage;
            }
            else if (IsSplitOddPages)
            {
                options.SplitType = SplitType.OddPages;
            }
            else if (IsSplitEvenPages)
            {
                options.SplitType = SplitType.EvenPages;
            }

            return options;
        }

        // ================= MERGE OPTIONS =================

        private MergeOptions GetMergeOptions()
        {
            // Every merge field is copied whatever the chosen mode, so values for modes that were
            // not chosen are sent too.
            MergeOptions options = new MergeOptions
            {
                IsMergeBySize = IsMergeBySize
            };

            // Parsed even when merge by size is off; text that fails, such as "", gives 0 rather
            // than an error.
            long.TryParse(MergeSplitSize, out long size);

            options.SplitSize = size;

            options.SplitSizeUnit = MergeSplitSizeUnit;

            options.IsMergeByPageRange = IsMergeByPageRange;

            options.MergePageRange = MergePageRange;

            // Both output flags are sent, so a state with neither set reaches the receiver as two
            // false values.
            options.CreateNewPdf = CreateNewPdf;

            options.MergeExistingPdf = MergeExistingPdf;

            options.ExistingPdfPath = ExistingPdfPath;

            return options;
        }
    }
}
