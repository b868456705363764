/*
 * Holds fixed product strings and numeric identifiers as static members.
 */
namespace PstSplit.ToolDetails
{
    /// <summary>
    /// Static product strings; ToolTitle is the caption for every message box in the view model.
    /// </summary>
    public class CToolDetails
    {
        public static string ToolTitle { get; } = "Solrevo PDF Split and Merge";
        /// <summary>
        /// ToolTitle is get-only, but these are public static fields, so any code can reassign them
        /// at run time.
        /// </summary>
        public static int ToolId = 41;
        public static string ToolName = "Solrevo PDF Split and Merge";
        public static int ModuleId = 45;
        public static string ModuleName = "Solrevo PDF Split and Merge";
        public static string Copyright = "Copyright © 2026 Solrevo Private Limited.";
        /// <summary>
        /// Links and mail targets are plain strings and are not checked here.
        /// </summary>
        public static string HomeLink = "https://solrevo.example";
        public static string SalesLink = "sales@solrevo.example";
        public static string SupportLink = "support@solrevo.example";
        public static string BuyNowLink = "https://solrevo.example/products/pdf-split/buy-online";
        public static string HomeMainLink = "https://solrevo.example/products/pdf-split";
        public static string ContactLink = "https://solrevo.example/contactUs";
    }
}
