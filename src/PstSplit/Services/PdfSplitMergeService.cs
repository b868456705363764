using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Pdf;
using PDF_Split_and_Merge.Models;

namespace PstSplit.Services
{
    /// <summary>
    /// Splits each source into parts, or merges all sources into one document. Each job returns
    /// the paths of the files it wrote; a wrong page list, range or size throws with a message
    /// that says why.
    /// </summary>
    public static class PdfSplitMergeService
    {
        /// <summary>
        /// A page to write, with the document whose attached files go along with it; null when
        /// attachments are skipped.
        /// </summary>
        private record struct OutputPage(Page Page, Document? AttachmentsFrom);

        /// <summary>
        /// Opens a source with its password when it has one.
        /// </summary>
        public static Document Open(PdfFile file)
        {
            return string.IsNullOrEmpty(file.Password)
                ? new Document(file.Path)
                : new Document(file.Path, file.Password);
        }

        #region Split

        /// <summary>
        /// Writes the parts of one source into destinationPath, named after the source and the
        /// pages they hold, for example "report_1-3.pdf", "report_odd.pdf" or "report_part2.pdf".
        /// A part that would be empty is not written.
        /// </summary>
        public static List<string> Split(PdfFile file, SplitOptions options, string destinationPath, bool skipAttachment)
        {
            using Document source = Open(file);
            int count = source.Pages.Count;
            string basePath = Path.Combine(destinationPath, Path.GetFileNameWithoutExtension(file.Path));
            List<OutputPage> pages = source.Pages.Select(p => new OutputPage(p, skipAttachment ? null : source)).ToList();

            if (options.SplitType == SplitType.Size)
                return SaveInParts(pages, options.SizeMB * UnitBytes("MB"), basePath);

            var parts = new List<(string Suffix, List<int> Numbers)>();
            switch (options.SplitType)
            {
                case SplitType.Page:
                    // Split after the page: 1 to n, then n + 1 to the last.
                    CheckPage(options.PageNumber, count, file.FileName);
                    parts.Add(Part(1, options.PageNumber));
                    parts.Add(Part(options.PageNumber + 1, count));
                    break;
                case SplitType.MultiplePages:
                    // Split after each listed page, for example "3,7" gives 1-3, 4-7 and 8 to the last.
                    int start = 1;
                    foreach (int page in Numbers(ParseRanges(options.MultiplePages, count, file.FileName)).Distinct().Order())
                    {
                        parts.Add(Part(start, page));
                        start = page + 1;
                    }
                    parts.Add(Part(start, count));
                    break;
                case SplitType.PageRange:
                    var ranges = ParseRanges(options.PageRange, count, file.FileName);
                    parts.Add((string.Join("_", ranges.Select(r => Part(r.From, r.To).Suffix)), Numbers(ranges).ToList()));
                    break;
                case SplitType.MultipleRanges:
                    parts.AddRange(ParseRanges(options.MultipleRanges, count, file.FileName).Select(r => Part(r.From, r.To)));
                    break;
                case SplitType.EachPage:
                    for (int page = 1; page <= count; page++)
                        parts.Add(Part(page, page));
                    break;
                case SplitType.OddPages:
                    parts.Add(("odd", Enumerable.Range(1, count).Where(p => p % 2 == 1).ToList()));
                    break;
                case SplitType.EvenPages:
                    if (count < 2)
                        throw new InvalidOperationException($"{file.FileName} has no even pages.");
                    parts.Add(("even", Enumerable.Range(1, count).Where(p => p % 2 == 0).ToList()));
                    break;
            }

            return parts
                .Where(p => p.Numbers.Count > 0)
                .Select(p => Write(p.Numbers.Select(n => pages[n - 1]).ToList(), $"{basePath}_{p.Suffix}.pdf"))
                .ToList();
        }

        /// <summary>
        /// Pages from to to, named "from-to", or just "from" for one page; empty when to is before
        /// from.
        /// </summary>
        private static (string Suffix, List<int> Numbers) Part(int from, int to)
        {
            return (from == to ? $"{from}" : $"{from}-{to}", Enumerable.Range(from, Math.Max(0, to - from + 1)).ToList());
        }

        #endregion

        #region Merge

        /// <summary>
        /// Merges all sources in list order. A new PDF is written as Merged_yyyyMMdd_HHmmss.pdf in
        /// destinationPath; an existing PDF (which wins when set) keeps its pages first and is saved
        /// over. By size, the result is written as parts named "name_partK.pdf" instead.
        /// </summary>
        public static List<string> Merge(List<PdfFile> files, MergeOptions options, string destinationPath, bool skipAttachment)
        {
            var documents = new List<Document>();
            try
            {
                var pages = new List<OutputPage>();
                string outputPath = Path.Combine(destinationPath, $"Merged_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");

                if (options.MergeExistingPdf)
                {
                    // The existing PDF keeps its own attached files whatever SkipAttachment says.
                    outputPath = options.ExistingPdfPath;
                    var existing = new Document(outputPath);
                    documents.Add(existing);
                    pages.AddRange(existing.Pages.Select(p => new OutputPage(p, existing)));
                }

                foreach (PdfFile file in files)
                {
                    Document source = Open(file);
                    documents.Add(source);
                    IEnumerable<int> numbers = options.IsMergeByPageRange
                        ? Numbers(ParseRanges(options.MergePageRange, source.Pages.Count, file.FileName))
                        : Enumerable.Range(1, source.Pages.Count);
                    pages.AddRange(numbers.Select(n => new OutputPage(source.Pages[n], skipAttachment ? null : source)));
                }

                if (options.IsMergeBySize)
                    return SaveInParts(pages, options.SplitSize * UnitBytes(options.SplitSizeUnit), Path.ChangeExtension(outputPath, null));

                return new List<string> { Write(pages, outputPath) };
            }
            finally
            {
                documents.ForEach(d => d.Dispose());
            }
        }

        private static long UnitBytes(string unit)
        {
            return unit switch
            {
                "KB" => 1024L,
                "GB" => 1024L * 1024 * 1024,
                _ => 1024L * 1024
            };
        }

        #endregion

        #region Pages and parts

        /// <summary>
        /// Reads entries "a" or "a-b" separated by commas; blank entries are ignored. Every page
        /// must lie between 1 and the page count, and a range must not end before it starts.
        /// </summary>
        private static List<(int From, int To)> ParseRanges(string text, int pageCount, string sourceName)
        {
            var ranges = new List<(int From, int To)>();
            foreach (string entry in (text ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                string[] bounds = entry.Split('-', StringSplitOptions.TrimEntries);
                if (bounds.Length > 2 || !int.TryParse(bounds[0], out int from) || !int.TryParse(bounds[^1], out int to))
                    throw new FormatException($"'{entry}' is not a page number or a range of pages.");
                if (to < from)
                    throw new FormatException($"The range '{entry}' ends before it starts.");
                CheckPage(from, pageCount, sourceName);
                CheckPage(to, pageCount, sourceName);
                ranges.Add((from, to));
            }
            return ranges;
        }

        private static IEnumerable<int> Numbers(List<(int From, int To)> ranges)
        {
            return ranges.SelectMany(r => Enumerable.Range(r.From, r.To - r.From + 1));
        }

        private static void CheckPage(int page, int pageCount, string sourceName)
        {
            if (page < 1 || page > pageCount)
                throw new InvalidOperationException($"{sourceName} has no page {page}; its pages are 1 to {pageCount}.");
        }

        /// <summary>
        /// Writes consecutive parts, each holding as many pages as fit in maxBytes when saved; a
        /// page that alone is bigger goes alone into its part.
        /// </summary>
        private static List<string> SaveInParts(List<OutputPage> pages, long maxBytes, string basePath)
        {
            if (maxBytes <= 0)
                throw new InvalidOperationException("The part size must be greater than 0.");

            var written = new List<string>();
            var part = new List<OutputPage>();
            foreach (OutputPage page in pages)
            {
                part.Add(page);
                if (part.Count > 1 && SavedSize(part) > maxBytes)
                {
                    part.RemoveAt(part.Count - 1);
                    written.Add(Write(part, $"{basePath}_part{written.Count + 1}.pdf"));
                    part = new List<OutputPage> { page };
                }
            }
            if (part.Count > 0)
                written.Add(Write(part, $"{basePath}_part{written.Count + 1}.pdf"));
            return written;
        }

        private static long SavedSize(List<OutputPage> pages)
        {
            using Document document = Build(pages);
            using var stream = new MemoryStream();
            document.Save(stream);
            return stream.Length;
        }

        private static string Write(List<OutputPage> pages, string path)
        {
            using Document document = Build(pages);
            document.Save(path);
            return path;
        }

        /// <summary>
        /// A new document of the pages, carrying the attached files of each document they bring.
        /// </summary>
        private static Document Build(List<OutputPage> pages)
        {
            var document = new Document();
            foreach (OutputPage page in pages)
                document.Pages.Add(page.Page);
            foreach (Document source in pages.Select(p => p.AttachmentsFrom).OfType<Document>().Distinct())
            {
                foreach (FileSpecification file in source.EmbeddedFiles)
                    document.EmbeddedFiles.Add(file);
            }
            return document;
        }

        #endregion
    }
}
