// Stand-in for the Aspose.Email members that the program names; it holds what it is given and
// unlocks nothing.
namespace Aspose.Email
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

namespace Aspose.Email.Storage.Pst
{
    public class FolderInfo
    {
        private readonly List<FolderInfo> _subFolders;

        public FolderInfo(int contentCount, params FolderInfo[] subFolders)
        {
            ContentCount = contentCount;
            _subFolders = subFolders.ToList();
        }

        public int ContentCount { get; }

        public List<FolderInfo> GetSubFolders() => _subFolders;
    }
}
