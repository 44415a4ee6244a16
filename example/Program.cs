/*
 * Demonstrates three modal windows in turn. First it fills one profile and shows the About dialog.
 * Then it builds an update result by hand and shows the update dialog with that result and the
 * same profile. Last, it builds a plain window and styles it with the Licensing part's theme
 * manager. Each ShowDialog blocks until its window closes, so each window opens only after the one
 * before it has closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ELDALIA.LORDEBEX.Help.Core.Profiles;
using ELDALIA.LORDEBEX.Help.Core.Services.UpdateChecker;
using ELDALIA.LORDEBEX.Help.Wpf.UI.Theming;
using ELDALIA.LORDEBEX.Help.Wpf.UI.Windows;
using LicensingThemeManager = ELDALIA.LORDEBEX.Licensing.Wpf.UI.Theming.ThemeManager;

namespace ELDALIA.LORDEBEX.Example;

public static class Program
{
    [STAThread]
    public static void Main()
    {
        // Every window is shown as a dialog, so the application is never run and never shut down.
        _ = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        // The Help theme is chosen once, before the first window is built.
        ThemeManager.SetTheme(AppTheme.Light);

        var profile = new ApplicationInfoProfile();
        profile.Product.ProductName = "Sample Editor";
        profile.Product.ProductId = "SAMPLE-EDITOR";
        profile.Product.Manufacturer = "Sample Company";
        profile.Product.Copyright = "© 2026 Sample Company";
        profile.Product.Description = "Edits samples.";
        profile.Product.DownloadPageUrl = "https://example.com/download";
        profile.Product.PrivacyPageUrl = "https://example.com/privacy";
        profile.Product.EmailContact = "support@example.com";
        new AboutWindow(profile).ShowDialog();

        // No check is run here; the outcome is supplied directly. ProductName is copied from the
        // profile so both dialogs name the same product.
        var result = new UpdateCheckResult
        {
            Success = true,
            UpdateAvailable = true,
            Title = "An update is available",
            ProductName = profile.Product.ProductName,
            LocalVersion = "1.0.0",
            RemoteVersion = "1.1.0",
            Message = "Version 1.1.0 can be downloaded."
        };
        new UpdateWindow(result, profile).ShowDialog();

        var closeButton = new Button { Content = "Close", Margin = new Thickness(24) };
        var window = new Window { Title = "Licensing theme", Width = 320, Height = 160, Content = closeButton };
        // The lambda captures window, which is why window must be declared before the handler is
        // attached.
        closeButton.Click += (_, _) => window.Close();
        // An alias is needed because the Help part also has a ThemeManager; this one styles the
        // given window directly.
        LicensingThemeManager.ApplyTheme(window);
        // When this dialog closes, Main returns and the process exits.
        window.ShowDialog();
    }
}
