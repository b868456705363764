/*
 * Names the split modes; GetSplitOptions in ViewPageViewModel picks one from the user's choice.
 */
namespace PDF_Split_and_Merge.Models
{
    public enum SplitType
    {
        None,
        Page,
        MultiplePages,
        PageRange,
        MultipleRanges,
        Size,
        EachPage,
        OddPages,
        EvenPages,
        OnePage
    }
}
