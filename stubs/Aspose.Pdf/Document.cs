// Replacement for the Aspose.Pdf document model (a paid library that can't be had here), with only
// the members the program calls. It hands on to PDFsharp: a document keeps its pages and its
// attached files, and Save writes them into a new PDF.
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Aspose.Pdf
{
    public class Document : IDisposable
    {
        private readonly PdfDocument? _pdf;

        public Document()
        {
        }

        public Document(string path) : this(path, null)
        {
        }

        /// <summary>
        /// A file that needs a password and gets none or a wrong one throws
        /// InvalidPasswordException; a file that is not a readable PDF throws
        /// InvalidPdfFileFormatException.
        /// </summary>
        public Document(string path, string? password)
        {
            byte[] bytes = File.ReadAllBytes(path);
            try
            {
                _pdf = PdfReader.Open(new MemoryStream(bytes), password, PdfDocumentOpenMode.Import);
            }
            catch (PdfReaderException ex) when (ex.Message.Contains("password", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidPasswordException(ex.Message);
            }
            catch (Exception ex)
            {
                throw new InvalidPdfFileFormatException(ex.Message);
            }

            for (int i = 0; i < _pdf.PageCount; i++)
                Pages.Add(new Page(_pdf.Pages[i], bytes, password, i));
            ReadEmbeddedFiles(_pdf.Internals.Catalog.Elements.GetDictionary("/Names")?.Elements.GetDictionary("/EmbeddedFiles"));
        }

        public PageCollection Pages { get; } = new();

        public List<FileSpecification> EmbeddedFiles { get; } = new();

        public void Save(string path)
        {
            using var output = Build();
            output.Save(path);
        }

        public void Save(Stream stream)
        {
            using var output = Build();
            output.Save(stream, false);
        }

        public void Dispose() => _pdf?.Dispose();

        private PdfDocument Build()
        {
            var output = new PdfDocument();
            foreach (Page page in Pages)
                output.AddPage(page.PdfPage);
            foreach (FileSpecification file in EmbeddedFiles)
            {
                // PDFsharp closes the stream it is given, so it gets a copy.
                var copy = new MemoryStream();
                file.Contents.Position = 0;
                file.Contents.CopyTo(copy);
                copy.Position = 0;
                output.AddEmbeddedFile(file.Name, copy);
            }
            return output;
        }

        /// <summary>
        /// Walks the name tree of attached files: pairs of name and file specification, and kids.
        /// </summary>
        private void ReadEmbeddedFiles(PdfDictionary? node)
        {
            if (node == null)
                return;
            PdfArray? names = node.Elements.GetArray("/Names");
            for (int i = 0; names != null && i + 1 < names.Elements.Count; i += 2)
            {
                PdfDictionary? file = names.Elements.GetDictionary(i + 1)?.Elements.GetDictionary("/EF")?.Elements.GetDictionary("/F");
                if (file?.Stream != null)
                    EmbeddedFiles.Add(new FileSpecification { Name = names.Elements.GetString(i), Contents = new MemoryStream(file.Stream.UnfilteredValue) });
            }
            PdfArray? kids = node.Elements.GetArray("/Kids");
            for (int i = 0; kids != null && i < kids.Elements.Count; i++)
                ReadEmbeddedFiles(kids.Elements.GetDictionary(i));
        }
    }

    /// <summary>
    /// The pages of a document, numbered from 1.
    /// </summary>
    public class PageCollection : IEnumerable<Page>
    {
        private readonly List<Page> _pages = new();

        public int Count => _pages.Count;

        public Page this[int number] => _pages[number - 1];

        public void Add(Page page) => _pages.Add(page);

        public IEnumerator<Page> GetEnumerator() => _pages.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A page keeps what rendering needs from its document: the file's bytes, its password and
    /// its place in the file.
    /// </summary>
    public class Page
    {
        internal Page(PdfPage pdfPage, byte[] fileBytes, string? password, int index)
        {
            PdfPage = pdfPage;
            FileBytes = fileBytes;
            Password = password;
            Index = index;
        }

        internal PdfPage PdfPage { get; }
        internal byte[] FileBytes { get; }
        internal string? Password { get; }
        internal int Index { get; }
    }

    public class FileSpecification
    {
        public string Name { get; set; } = string.Empty;
        public Stream Contents { get; set; } = Stream.Null;
    }

    public class InvalidPasswordException : Exception
    {
        public InvalidPasswordException(string message) : base(message)
        {
        }
    }

    public class InvalidPdfFileFormatException : Exception
    {
        public InvalidPdfFileFormatException(string message) : base(message)
        {
        }
    }
}
