/*
 * Plain settings object for a merge run: two pairs of flags choose between merging by size or by
 * page range, and between creating a new PDF or adding to an existing file.
 */
namespace PDF_Split_and_Merge.Models
{
    public class MergeOptions
    {
        public bool IsMergeBySize { get; set; }
        public long SplitSize { get; set; }
        public string SplitSizeUnit { get; set; } = "MB";
        public bool IsMergeByPageRange { get; set; }
        public string MergePageRange { get; set; } = "";
        public bool CreateNewPdf { get; set; } = true;
        public bool MergeExistingPdf { get; set; }
        public string ExistingPdfPath { get; set; } = "";
    }
}
