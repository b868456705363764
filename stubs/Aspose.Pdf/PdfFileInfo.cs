// Replacement for Aspose.Pdf.Facades.PdfFileInfo, with only the member the program calls.
namespace Aspose.Pdf.Facades
{
    public class PdfFileInfo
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
    }
}
