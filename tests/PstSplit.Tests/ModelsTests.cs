/*
 * Checks MIME and extension detection on a PDF header, on other bytes and on a path with no file,
 * and checks that a logged line lands in a file under the assembly's folder.
 */
using PDF_Split_and_Merge.Models;
using PstSplit.loggers;
using Xunit;

namespace PstSplit.Tests
{
    public class ModelsTests
    {
        [Theory]
        [InlineData("%PDF-1.7\n", "application/pdf", "pdf")]
        [InlineData("PK\u0003\u0004 not a pdf", "application/octet-stream", "")]
        [InlineData(null, "application/octet-stream", "")]
        public void MimeDetection_tells_a_pdf_from_other_and_missing_files(string? content, string mime, string extension)
        {
            // The name has no extension, so the results cannot come from one.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // With null content no file is written, so the path does not exist.
            if (content != null)
                File.WriteAllText(path, content);

            Assert.Equal(mime, MimeDetectionService.DetectMimeType(path));
            Assert.Equal(extension, MimeDetectionService.DetectFileExtension(path));
        }

        [Fact]
        public void WriteLog_reaches_a_log_file_beside_the_assembly()
        {
            string text = "log line " + Guid.NewGuid();

            CLogger.GetObject().WriteLog(text);

            // Any file in the folder may hold the line, so the test does not depend on the log
            // file's name.
            string folder = Path.Combine(AppContext.BaseDirectory, "Config", "Logs");
            Assert.Contains(Directory.GetFiles(folder), f => File.ReadAllText(f).Contains(text));
        }
    }
}
