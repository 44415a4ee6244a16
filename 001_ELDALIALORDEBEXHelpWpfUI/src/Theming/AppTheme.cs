/*
 * Two theme options: Light is zero and Dark is one.
 */
namespace ELDALIA.LORDEBEX.Help.Wpf.UI.Theming
{
    public enum AppTheme
    {
        Light = 0,
        Dark = 1
    }
}
