/*
 * Observable row model for one PDF in a file list, holding the selection state, display name, size
 * text, path and a per-file password. Each instance setter raises a property change every time it
 * is assigned, even when the value is the same. IsPasswordProtected and Passwordnew are static, so
 * every PdfFile shares one value of each rather than having its own.
 */
using Aspose.Email.Storage.Pst;
using PstSplit.Core;
using PstSplit.Services;

namespace PDF_Split_and_Merge.Models
{
    public class PdfFile : ObservableObject
    {
        private bool _isSelected;

        /// <summary>
        /// Static, so setting it from inside the assembly affects all files at once.
        /// </summary>
        public static bool IsPasswordProtected { get; internal set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
        private string? _fileName = string.Empty;
        public string FileName
        {
            get => _fileName;
            set
            {
                _fileName = value;
                OnPropertyChanged(nameof(FileName));
            }
        }

        private string? _size = string.Empty;
        public string Size
        {
            get => _size;
            set
            {
                _size = value;
                OnPropertyChanged(nameof(Size));
            }
        }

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

        /// <summary>
        /// Unlike the other properties, it raises no change notification, so bound views don't
        /// refresh when it is assigned.
        /// </summary>
        public string Password { get; set; } = "";
        public static string Passwordnew { get;set; }

        private bool IsPstCorrupt { get; set; }
    }

}
