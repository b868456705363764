/*
 * Observable result row with a name, a size string and a status string for a processed file; each
 * setter goes through the base SetProperty.
 */
using PstSplit.Core;

namespace PDF_Split_and_Merge.Models
{
    public class ProcessedFileInfo : ObservableObject
    {
        private string _fileName;
        public string FileName
        {
            get => _fileName;
            set => SetProperty(ref _fileName, value);
        }
        private string _size;
        public string Size
        {
            get => _size;
            set => SetProperty(ref _size, value);
        }

        private string _status;
        public string Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }
    }
}
