// Replacement for the Aspose.Pdf licence class; it unlocks nothing.
namespace Aspose.Pdf
{
    public class License
    {
        /// <summary>
        /// Throws when the stream holds no licence text.
        /// </summary>
        public void SetLicense(Stream stream)
        {
            if (string.IsNullOrWhiteSpace(new StreamReader(stream).ReadToEnd()))
                throw new InvalidOperationException("No licence text was given.");
        }
    }
}
