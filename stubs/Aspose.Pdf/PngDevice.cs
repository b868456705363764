// Replacement for Aspose.Pdf.Devices: renders a page as PNG through PDFtoImage.
namespace Aspose.Pdf.Devices
{
    public class Resolution
    {
        public Resolution(int dpi)
        {
            Dpi = dpi;
        }

        internal int Dpi { get; }
    }

    public class PngDevice
    {
        private readonly Resolution _resolution;

        public PngDevice(Resolution resolution)
        {
            _resolution = resolution;
        }

        /// <summary>
        /// Writes the page into the stream as PNG at the device's resolution.
        /// </summary>
        public void Process(Page page, Stream output)
        {
            PDFtoImage.Conversion.SavePng(output, page.FileBytes, page.Index, page.Password,
                new PDFtoImage.RenderOptions(Dpi: _resolution.Dpi));
        }
    }
}
