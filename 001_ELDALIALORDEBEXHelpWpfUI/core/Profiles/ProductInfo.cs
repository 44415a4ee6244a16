/*
 * Product details that ApplicationInfoProfile carries for the calling application. Every property
 * starts as an empty string, so none of them is null unless the caller assigns null.
 */
namespace ELDALIA.LORDEBEX.Help.Core.Profiles
{
    public class ProductInfo
    {
        public string ProductName { get; set; } = string.Empty;
        public string ProductId { get; set; } = string.Empty;
        public string Manufacturer { get; set; } = string.Empty;
        public string Copyright { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string DownloadPageUrl { get; set; } = string.Empty;
        public string PrivacyPageUrl { get; set; } = string.Empty;
        public string EmailContact { get; set; } = string.Empty;
    }
}
