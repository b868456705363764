/*
 * Runs a split or merge job on a pool thread and reports progress through bindable collections and
 * properties. The constructor appends one row per source to the shared Nodes collection and keeps
 * a parallel list, so index i of the files and of the rows refer to the same source. Process fills
 * in each row's page count and status and passes written paths to AddProcessedFiles, which adds
 * rows through the dispatcher. It then sets StatusText and, last of all, IsFinished.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using PDF_Split_and_Merge.Models;
using PstSplit.Core;
using PstSplit.loggers;
using PstSplit.Services;

namespace PstSplit.ViewModels
{
    /// <summary>
    /// Processing view: shows each source with its status and each file written. The work starts
    /// in the constructor, off the UI thread.
    /// </summary>
    public class SplittingViewModel : ViewModelBase
    {
        /// <summary>
        /// The caller passes this collection in; rows already in it stay, and the new sources are
        /// appended after them.
        /// </summary>
        public ObservableCollection<SourceNode> Nodes { get; }

        public ObservableCollection<ProcessedFileInfo> ProcessedFiles { get; } = new ObservableCollection<ProcessedFileInfo>();

        public string DestinationPath { get; }

        private string _statusText = "Processing...";
        public string StatusText
        {
            get => _statusText;
            set => SetProperty(ref _statusText, value);
        }

        /// <summary>
        /// Set only after StatusText holds its final text, so a view reacting to it already finds
        /// the summary in place.
        /// </summary>
        private bool _isFinished;
        public bool IsFinished
        {
            get => _isFinished;
            set => SetProperty(ref _isFinished, value);
        }

        public SplittingViewModel(List<PdfFile> files, ObservableCollection<SourceNode> nodes, SplitOptions splitOptions, MergeOptions mergeOptions, string destinationPath, bool split, bool merge, bool skipAttachment)
        {
            Nodes = nodes;
            DestinationPath = destinationPath;

            var sourceNodes = new List<SourceNode>();
            foreach (PdfFile file in files)
            {
                var node = new SourceNode { Name = file.FileName, Path = file.Path };
                sourceNodes.Add(node);
                Nodes.Add(node);
            }

            // Not awaited, so the constructor returns at once; each operation's exceptions are
            // caught inside Process.
            Task.Run(() => Process(files, sourceNodes, splitOptions, mergeOptions, destinationPath, merge, skipAttachment));
        }

        /// <summary>
        /// A merge succeeds or fails for all sources at once; a split fails one source and goes on
        /// with the others.
        /// </summary>
        private void Process(List<PdfFile> files, List<SourceNode> sourceNodes, SplitOptions splitOptions, MergeOptions mergeOptions, string destinationPath, bool merge, bool skipAttachment)
        {
            // Counts failed sources, not files: a failed merge counts every source, and a failed
            // split counts one.
            int failed = 0;
            if (merge)
            {
                try
                {
                    // Every source is opened once for its page count before Merge is called, so a
                    // source that won't open, such as one with a wrong password, fails the whole
                    // merge before anything is written.
                    for (int i = 0; i < files.Count; i++)
                        sourceNodes[i].ItemCount = CountPages(files[i]);
                    AddProcessedFiles(PdfSplitMergeService.Merge(files, mergeOptions, destinationPath, skipAttachment));
                    sourceNodes.ForEach(n => n.Status = "Completed");
                }
                catch (Exception ex)
                {
                    CLogger.GetObject().WriteLog(ex.ToString());
                    sourceNodes.ForEach(n => n.Status = "Failed: " + ex.Message);
                    failed = files.Count;
                }
            }
            else
            {
                for (int i = 0; i < files.Count; i++)
                {
                    try
                    {
                        // The count is set before the split runs, so a source that opens but then
                        // fails to split still shows its number of pages.
                        sourceNodes[i].ItemCount = CountPages(files[i]);
                        AddProcessedFiles(PdfSplitMergeService.Split(files[i], splitOptions, destinationPath, skipAttachment));
                        sourceNodes[i].Status = "Completed";
                    }
                    catch (Exception ex)
                    {
                        CLogger.GetObject().WriteLog(ex.ToString());
                        sourceNodes[i].Status = "Failed: " + ex.Message;
                        failed++;
                    }
                }
            }

            // Dispatcher.Invoke waits until the rows are added, so this count includes every file
            // written. For example, two sources split into 3 and 2 parts with none failing give
            // "Completed: 5 file(s) written."
            StatusText = failed == 0
                ? $"Completed: {ProcessedFiles.Count} file(s) written."
                : $"Finished: {ProcessedFiles.Count} file(s) written, {failed} source(s) failed.";
            IsFinished = true;
        }

        /// <summary>
        /// Opens the source with its password only to read the page count, then closes it; Split
        /// and Merge open it again on their own.
        /// </summary>
        private static int CountPages(PdfFile file)
        {
            using var document = PdfSplitMergeService.Open(file);
            return document.Pages.Count;
        }

        /// <summary>
        /// The list is bound to the view, so rows are added on the UI thread.
        /// </summary>
        private void AddProcessedFiles(List<string> paths)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                foreach (string path in paths)
                {
                    // The size is read from the file on disk after it has been written.
                    ProcessedFiles.Add(new ProcessedFileInfo
                    {
                        FileName = Path.GetFileName(path),
                        Size = HomeViewModel.FormatFileSize(new FileInfo(path).Length),
                        Status = "Completed"
                    });
                }
            });
        }
    }
}
