// Replacement for Aspose.Pdf.Facades.PdfFileInfo, with only the member the program calls.
namespace Aspose.Pdf.Facades
{
    public class PdfFileInfo : IDisposable
    {
        public PdfFileInfo(string path)
        {
            try
            {
                using var document = new Document(path);
            }
            catch (InvalidPasswordException)
            {
                IsEncrypted = true;
            }
        }

        /// <summary>
        /// True when the file needs a password to open.
        /// </summary>
        public bool IsEncrypted { get; }

        /// <summary>
        /// Nothing to release: the constructor closes the file before it returns.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
