// Stand-in for the maker's licensing library and its licence server, which can't be had here.
// It always refuses: the status is always Trial and no key or licence file is ever activated.
namespace LicenseApi
{
    /// <summary>
    /// Professional and Licensed are other names of License, and Expire of ModelExpired.
    /// </summary>
    public enum ToolVersion
    {
        Trial,
        License,
        Professional = License,
        Licensed = License,
        ModelExpired,
        Expire = ModelExpired
    }

    public enum PricingType
    {
        Perpetual
    }

    public class SubscriptionRequestModel
    {
        public int ModuleIndex { get; set; }
        public string ModelName { get; set; } = string.Empty;
        public PricingType pricingType { get; set; }
    }

    public class LicenseController
    {
        private const string NotActivated = "The licence could not be activated.";
        private readonly int _toolId;
        private readonly string _toolName;

        public LicenseController(int toolId, string toolName)
        {
            _toolId = toolId;
            _toolName = toolName;
        }

        public ToolVersion GetLicenceStatus(int value) => ToolVersion.Trial;

        public bool ActivateLicenseByKey(string key, int moduleId, out string err)
        {
            err = NotActivated;
            return false;
        }

        public bool ActivateLicense(string filePath, out string err)
        {
            err = NotActivated;
            return false;
        }

        /// <summary>
        /// Writes the request (tool id and name, then each module's index, name and pricing type)
        /// into the temp folder and returns the file's path.
        /// </summary>
        public string GenerateCustomLicenceRequest(List<SubscriptionRequestModel> modules)
        {
            string path = Path.Combine(Path.GetTempPath(), $"LicenceRequest_{_toolId}.txt");
            File.WriteAllLines(path, modules
                .Select(m => $"{m.ModuleIndex}\t{m.ModelName}\t{m.pricingType}")
                .Prepend($"{_toolId}\t{_toolName}"));
            return path;
        }
    }
}
