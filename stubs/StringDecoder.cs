// Stand-in for the code that hides the Licensing part's own strings. It decodes nothing: every id
// gives an empty string, so no element's Tag matches the title-bar tag and every element is themed.
namespace ELDALIA.LORDEBEX.Licensing.Wpf.UI
{
    internal static class StringDecoder
    {
        public static string ae(int id) => string.Empty;
    }
}
