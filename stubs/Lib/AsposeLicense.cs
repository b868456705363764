// Stand-in for the maker's store of its licence text; this build holds none.
namespace Lib
{
    public static class AsposeLicense
    {
        public static string Get() => string.Empty;
    }
}
