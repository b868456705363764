/*
 * Exercises PdfSplitMergeService on small PDFs that PDFsharp builds in a temporary folder. MakePdf
 * gives each source pages of rising width and, optionally, padding, an attachment or a password.
 * Widths and Attachments then read the outputs back to show which pages and attached files each
 * written file holds.
 */
using System.Security.Cryptography;
using System.Text;
using Aspose.Pdf;
using PDF_Split_and_Merge.Models;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PstSplit.Services;
using Xunit;

namespace PstSplit.Tests
{
    /// <summary>
    /// Each page of a test PDF is one point wider than the one before, starting from a width that
    /// tells the source, so an output's widths show which pages it holds.
    /// </summary>
    public class PdfSplitMergeServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own empty folder,
        /// which Dispose deletes with its contents.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("pdf-split-tests").FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// With the default width of 100, the pages measure 101, 102 and so on; paddingKb needs one
        /// entry per page.
        /// </summary>
        private PdfFile MakePdf(string name, int pages, int width = 100, string? password = null, string? attachment = null, int[]? paddingKb = null)
        {
            var document = new PdfDocument();
            for (int i = 1; i <= pages; i++)
            {
                PdfPage page = document.AddPage();
                page.Width = XUnit.FromPoint(width + i);
                // A comment of random hex digits gives the page a size; saved, it takes a little
                // more than half.
                if (paddingKb != null)
                    page.Contents.AppendContent().CreateStream(Encoding.ASCII.GetBytes("% " + Convert.ToHexString(RandomNumberGenerator.GetBytes(paddingKb[i - 1] * 512)) + "\n"));
            }
            if (attachment != null)
                document.AddEmbeddedFile(attachment, new MemoryStream(Encoding.UTF8.GetBytes("contents of " + attachment)));
            if (password != null)
            {
                document.SecuritySettings.UserPassword = password;
                document.SecuritySettings.OwnerPassword = password + "-owner";
            }
            string path = Path.Combine(_folder, name + ".pdf");
            document.Save(path);
            // Password is always empty here, so the source opens without one until a test sets it.
            return new PdfFile { FileName = name + ".pdf", Path = path, Password = "" };
        }

        private static int[] Widths(string path)
        {
            using PdfDocument document = PdfReader.Open(path, PdfDocumentOpenMode.Import);
            return document.Pages.Cast<PdfPage>().Select(p => (int)Math.Round(p.Width.Point)).ToArray();
        }

        private static string[] Attachments(string path)
        {
            using var document = new Document(path);
            return document.EmbeddedFiles.Select(f => f.Name).ToArray();
        }

        /// <summary>
        /// Outputs go into a subfolder, so counting its files sees only what a split wrote.
        /// </summary>
        private string Out(string name) => Path.Combine(_folder, "out", name);

        private static SplitOptions Options(SplitType type, string input)
        {
            // Non-numeric input such as "" or "4, 2" leaves number at 0. The same text fills every
            // option, and the SplitType decides which one is read.
            int.TryParse(input, out int number);
            return new SplitOptions { SplitType = type, PageNumber = number, SizeMB = number, MultiplePages = input, PageRange = input, MultipleRanges = input };
        }

        /// <summary>
        /// Each expected entry is a file name, a colon and the page numbers it holds, in the order
        /// Split returns the files; for example "4, 2" is sorted to 2 and 4, giving 1-2, 3-4 and 5.
        /// </summary>
        [Theory]
        [InlineData(SplitType.Page, "3", "report_1-3:1,2,3 report_4-5:4,5")]
        [InlineData(SplitType.Page, "5", "report_1-5:1,2,3,4,5")]
        [InlineData(SplitType.MultiplePages, "4, 2", "report_1-2:1,2 report_3-4:3,4 report_5:5")]
        [InlineData(SplitType.PageRange, "2-3,5", "report_2-3_5:2,3,5")]
        [InlineData(SplitType.MultipleRanges, "1-2,,4-5", "report_1-2:1,2 report_4-5:4,5")]
        [InlineData(SplitType.EachPage, "", "report_1:1 report_2:2 report_3:3 report_4:4 report_5:5")]
        [InlineData(SplitType.OddPages, "", "report_odd:1,3,5")]
        [InlineData(SplitType.EvenPages, "", "report_even:2,4")]
        public void Split_writes_the_parts_of_each_mode(SplitType type, string input, string expected)
        {
            PdfFile source = MakePdf("report", 5);
            Directory.CreateDirectory(Out(""));

            List<string> written = PdfSplitMergeService.Split(source, Options(type, input), Out(""), false);

            // Subtracting 100 turns each width back into its source page number.
            string actual = string.Join(" ", written.Select(p => Path.GetFileNameWithoutExtension(p) + ":" + string.Join(",", Widths(p).Select(w => w - 100))));
            Assert.Equal(expected, actual);
            // No other files exist, so an empty part, such as 6-5 when a 5-page file is split at
            // page 5, is skipped and not written.
            Assert.Equal(written.Count, Directory.GetFiles(Out("")).Length);
        }

        [Fact]
        public void Split_by_size_fills_each_part_and_puts_a_larger_page_alone()
        {
            PdfFile source = MakePdf("big", 5, paddingKb: new[] { 500, 500, 500, 2500, 500 });
            Directory.CreateDirectory(Out(""));

            // "1" sets a limit of 1,048,576 bytes; 500 KB of padding saves to a little over 250 KB
            // and 2500 KB to over 1 MB. Pages 1 to 3 fit together, and adding page 4 overflows and
            // closes part 1. Page 4 alone is already over the limit, so adding page 5 closes part
            // 2, and page 5 fills part 3.
            List<string> written = PdfSplitMergeService.Split(source, Options(SplitType.Size, "1"), Out(""), false);

            Assert.Equal(new[] { "big_part1.pdf", "big_part2.pdf", "big_part3.pdf" }, written.Select(Path.GetFileName));
            Assert.Equal(new[] { 101, 102, 103 }, Widths(written[0]));
            Assert.Equal(new[] { 104 }, Widths(written[1]));
            Assert.Equal(new[] { 105 }, Widths(written[2]));
            // Only parts with more than one page must stay within the limit, since page 4 alone
            // exceeds it.
            Assert.All(written.Where(p => Widths(p).Length > 1), p => Assert.True(new FileInfo(p).Length <= 1024 * 1024));
        }

        [Fact]
        public void Merge_writes_a_new_pdf_of_all_sources_in_order()
        {
            var files = new List<PdfFile> { MakePdf("a", 3, 100), MakePdf("b", 2, 200) };

            // With default options the test expects one new timestamped PDF holding every page of
            // each source.
            List<string> written = PdfSplitMergeService.Merge(files, new MergeOptions(), _folder, false);

            Assert.Matches(@"^Merged_\d{8}_\d{6}\.pdf$", Path.GetFileName(Assert.Single(written)));
            Assert.Equal(new[] { 101, 102, 103, 201, 202 }, Widths(written[0]));
        }

        [Fact]
        public void Merge_into_an_existing_pdf_puts_its_pages_first_and_saves_over_it()
        {
            string existing = MakePdf("existing", 2, 300).Path;
            var files = new List<PdfFile> { MakePdf("a", 2, 100), MakePdf("b", 1, 200) };
            // CreateNewPdf is set as well, yet the existing PDF becomes the output.
            var options = new MergeOptions { CreateNewPdf = true, MergeExistingPdf = true, ExistingPdfPath = existing };

            List<string> written = PdfSplitMergeService.Merge(files, options, _folder, false);

            Assert.Equal(existing, Assert.Single(written));
            Assert.Equal(new[] { 301, 302, 101, 102, 201 }, Widths(existing));
            // No Merged_ file exists, so nothing was written under the new-file name.
            Assert.Empty(Directory.GetFiles(_folder, "Merged_*"));
        }

        [Fact]
        public void Merge_by_page_range_takes_those_pages_of_each_source()
        {
            var files = new List<PdfFile> { MakePdf("a", 4, 100), MakePdf("b", 3, 200) };
            // The range applies to each source: pages 1 to 3 of a's 4 pages, and all 3 of b's.
            var options = new MergeOptions { IsMergeByPageRange = true, MergePageRange = "1, 2-3" };

            List<string> written = PdfSplitMergeService.Merge(files, options, _folder, false);

            Assert.Equal(new[] { 101, 102, 103, 201, 202, 203 }, Widths(Assert.Single(written)));
        }

        [Fact]
        public void Merge_by_size_writes_parts_within_the_size_in_its_unit()
        {
            var files = new List<PdfFile>
            {
                MakePdf("a", 2, 100, paddingKb: new[] { 75, 75 }),
                MakePdf("b", 2, 200, paddingKb: new[] { 75, 75 })
            };
            // Each page saves to a little over 37.5 KB, and the limit is 100 × 1024 = 102,400
            // bytes. Two pages fit but a third overflows, so the four merged pages fall into two
            // parts of two pages, one part per source.
            var options = new MergeOptions { IsMergeBySize = true, SplitSize = 100, SplitSizeUnit = "KB" };

            List<string> written = PdfSplitMergeService.Merge(files, options, _folder, false);

            Assert.Equal(2, written.Count);
            Assert.Matches(@"^Merged_\d{8}_\d{6}_part1\.pdf$", Path.GetFileName(written[0]));
            Assert.EndsWith("_part2.pdf", written[1]);
            Assert.Equal(new[] { 101, 102 }, Widths(written[0]));
            Assert.Equal(new[] { 201, 202 }, Widths(written[1]));
            Assert.All(written, p => Assert.True(new FileInfo(p).Length <= 100 * 1024));
        }

        /// <summary>
        /// When not skipped, the existing PDF gains a.txt and b.txt beside own.txt, and each split
        /// part of a carries a.txt. When skipped, the existing PDF keeps only own.txt and the parts
        /// carry nothing.
        /// </summary>
        [Theory]
        [InlineData(false, new[] { "a.txt", "b.txt", "own.txt" }, new[] { "a.txt" })]
        [InlineData(true, new[] { "own.txt" }, new string[0])]
        public void Outputs_carry_the_attachments_of_their_sources_unless_skipped(bool skipAttachment, string[] merged, string[] split)
        {
            string existing = MakePdf("existing", 1, 300, attachment: "own.txt").Path;
            var files = new List<PdfFile> { MakePdf("a", 2, 100, attachment: "a.txt"), MakePdf("b", 1, 200, attachment: "b.txt") };
            Directory.CreateDirectory(Out(""));

            // The merge saves only over the existing PDF, so the split below reads a's original
            // pages.
            PdfSplitMergeService.Merge(files, new MergeOptions { MergeExistingPdf = true, ExistingPdfPath = existing }, _folder, skipAttachment);
            List<string> parts = PdfSplitMergeService.Split(files[0], Options(SplitType.EachPage, ""), Out(""), skipAttachment);

            Assert.Equal(merged.Order(), Attachments(existing).Order());
            Assert.All(parts, p => Assert.Equal(split, Attachments(p)));
            if (!skipAttachment)
            {
                using var document = new Document(parts[0]);
                // Reads the bytes back, so the part carries the attached file's contents and not
                // just its name.
                Assert.Equal("contents of a.txt", new StreamReader(document.EmbeddedFiles[0].Contents).ReadToEnd());
            }
        }

        [Fact]
        public void A_protected_source_opens_with_its_password()
        {
            PdfFile source = MakePdf("locked", 3, password: "secret");
            Directory.CreateDirectory(Out(""));

            // MakePdf left the password empty, so this first split opens the file without one and
            // throws.
            Assert.Throws<InvalidPasswordException>(() => PdfSplitMergeService.Split(source, Options(SplitType.OddPages, ""), Out(""), false));
            source.Password = "secret";
            List<string> written = PdfSplitMergeService.Split(source, Options(SplitType.OddPages, ""), Out(""), false);

            Assert.Equal(new[] { 101, 103 }, Widths(Assert.Single(written)));
        }

        /// <summary>
        /// Each case pairs rejected input with part of its message: "x" is no number, pages 6 and 0
        /// lie outside 1 to 5, "4-3" runs backwards, a one-page file has no even page, and a size
        /// of 0 is refused.
        /// </summary>
        [Theory]
        [InlineData(SplitType.MultiplePages, "2,x", 5, "'x' is not a page number")]
        [InlineData(SplitType.PageRange, "4-6", 5, "report.pdf has no page 6")]
        [InlineData(SplitType.Page, "0", 5, "report.pdf has no page 0")]
        [InlineData(SplitType.MultipleRanges, "1-2,4-3", 5, "'4-3' ends before it starts")]
        [InlineData(SplitType.EvenPages, "", 1, "report.pdf has no even pages")]
        [InlineData(SplitType.Size, "0", 5, "greater than 0")]
        public void Split_fails_a_source_with_the_reason(SplitType type, string input, int pages, string reason)
        {
            PdfFile source = MakePdf("report", pages);
            Directory.CreateDirectory(Out(""));

            Exception error = Record.Exception(() => PdfSplitMergeService.Split(source, Options(type, input), Out(""), false));

            Assert.Contains(reason, error?.Message);
            // Every check runs before the first write, so a rejected source leaves the folder
            // empty.
            Assert.Empty(Directory.GetFiles(Out("")));
        }

        [Fact]
        public void Merge_fails_naming_the_source_that_lacks_a_page()
        {
            // Range "2" suits a, which has 3 pages, but not short, which has 1, so the message
            // must name short.pdf.
            var files = new List<PdfFile> { MakePdf("a", 3, 100), MakePdf("short", 1, 200) };
            var options = new MergeOptions { IsMergeByPageRange = true, MergePageRange = "2" };

            Exception error = Record.Exception(() => PdfSplitMergeService.Merge(files, options, Out(""), false));

            Assert.Contains("short.pdf has no page 2", error?.Message);
        }
    }
}
