/*
 * Tree node for a selectable source hierarchy, used as a bindable view model. Setting IsSelected
 * first calls the optional SelectionChanged callback, so an owner can react, and then pushes the
 * same value down to every child. Each child then does the same, so a change moves down the whole
 * subtree. Name, ItemCount and ShowCount also raise a change for the derived DisplayNameWithCount,
 * so a label bound to it updates whenever any of the three changes.
 */
using System;
using Aspose.Email.Storage.Pst;
using PstSplit.Core;
using PstSplit.Services;
using System.Collections.ObjectModel;
namespace PDF_Split_and_Merge.Models
{
    public class SourceNode : ObservableObject
    {
        private bool _isSelected = true;

        // Callback to notify parent/root
        public Action<SourceNode, bool>? SelectionChanged { get; set; }

        private bool _isSelectedfile;

        public bool IsSelected
        {
            get => _isSelectedfile;
            set
            {
                // The body runs only when SetProperty reports a real change, so a child that
                // already holds the value stops the cascade below it.
                if (SetProperty(ref _isSelectedfile, value))
                {
                    // Notify parent
                    SelectionChanged?.Invoke(this, value);

                    // Propagate to children
                    foreach (var child in Children)
                    {
                        // A child that changes calls its own SelectionChanged and then moves on to
                        // its children, which makes the walk recursive.
                        child.IsSelected = value;
                    }
                }
            }
        }

        private string _name = string.Empty;
        public string Name
        {
            get => _name;
            set
            {
                if (SetProperty(ref _name, value))
                {
                    OnPropertyChanged(nameof(DisplayNameWithCount));
                }
            }
        }
        public string FolderPath { get; set; } = string.Empty;
        private string? _path = string.Empty;
        public string Path
        {
            get => _path;
            set
            {
                _path = value;
                OnPropertyChanged(nameof(Path));
            }
        }
        private int _itemCount;
        public int ItemCount
        {
            get => _itemCount;
            set
            {
                if (SetProperty(ref _itemCount, value))
                    OnPropertyChanged(nameof(DisplayNameWithCount));
            }
        }
        private bool _showCount = true;
        public bool ShowCount
        {
            get => _showCount;
            set
            {
                if (SetProperty(ref _showCount, value))
                    OnPropertyChanged(nameof(DisplayNameWithCount));
            }
        }
        /// <summary>
        /// For example, Name "Inbox" with ItemCount 12 shows "Inbox (12)", and with ShowCount false
        /// shows just "Inbox".
        /// </summary>
        public string DisplayNameWithCount =>
     ShowCount ? $"{Name} ({ItemCount})" : Name;
        /// <summary>
        /// Recursively adds a PST folder's own ContentCount to those of all its subfolders. A
        /// folder holding 5 items, with subfolders holding 3 and 2, gives 10. If any read throws,
        /// the sum built so far is kept for that folder.
        /// </summary>
        private int GetFolderTotalItemCount(FolderInfo folder)
        {
            int count = 0;

            try
            {
                // Current folder count
                count += folder.ContentCount;

                // Traverse subfolders
                foreach (FolderInfo subFolder in folder.GetSubFolders())
                {
                    count += GetFolderTotalItemCount(subFolder);
                }
            }
            catch
            {
                // Ignore corrupt folders
            }

            return count;
        }
        /// <summary>
        /// Initialized empty, so the loop in the IsSelected setter always has a collection to
        /// iterate.
        /// </summary>
        public ObservableCollection<SourceNode> Children { get; set; } = new();
        public string IconPath { get; set; } = "/Assets/root.png";
        private bool _isExpanded = true;
        public bool IsExpanded
        {
            get => _isExpanded;
            set { _isExpanded = value; OnPropertyChanged(nameof(IsExpanded)); }
        }

        public string FilePath { get; set; }

        private string _status = "Pending";
        public string Status { get => _status; set { _status = value; OnPropertyChanged(nameof(Status)); } }
    }
}
