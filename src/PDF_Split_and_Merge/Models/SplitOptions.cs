/*
 * Settings for one split run, where SplitType chooses which of the page or size fields are used.
 */
namespace PDF_Split_and_Merge.Models
{
    public class SplitOptions
    {
        public SplitType SplitType { get; set; }
        public int PageNumber { get; set; }
        public string MultiplePages { get; set; }
        public string PageRange { get; set; }
        public string MultipleRanges { get; set; }
        public long SizeMB { get; set; }
    }
}
