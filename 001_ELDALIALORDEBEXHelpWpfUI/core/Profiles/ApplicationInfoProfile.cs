namespace ELDALIA.LORDEBEX.Help.Core.Profiles
{
    /// <summary>
    /// What the About and update dialogs show of the calling application. The caller fills it.
    /// </summary>
    public class ApplicationInfoProfile
    {
        public ProductInfo Product { get; set; } = new ProductInfo();
    }
}
