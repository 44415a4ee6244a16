/*
 * Shows an about dialog filled from an application profile. The constructor rejects a null
 * profile, themes the window, turns the bundled product logo into a frozen WPF bitmap, then copies
 * product fields into labels and link runs. The version comes from the running executable's
 * version data rather than the profile, reduced to three parts or four when a revision is set.
 * Link clicks read back the text placed in the runs during loading and hand it to the shell, so
 * the shown address and the opened one match.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ELDALIA.LORDEBEX.Help.Core.Profiles;
using ELDALIA.LORDEBEX.Help.Wpf.UI.Theming;
namespace ELDALIA.LORDEBEX.Help.Wpf.UI.Windows
{
    public partial class AboutWindow : Window
    {
        private readonly ApplicationInfoProfile _profile;
        public AboutWindow(ApplicationInfoProfile profile)
        {
            // The null check comes before InitializeComponent, so a missing profile fails before
            // any UI is built.
            _profile = profile ?? throw new ArgumentNullException(nameof(profile));
            // Named elements such as LogoBorder, the labels and the runs exist only after
            // InitializeComponent, so theming, logo setup and profile loading must follow it.
            InitializeComponent();
            ThemeManager.ApplyTheme(this);
            ConfigureProductLogo();
            LoadProfile(profile);
        }
        /// <summary>
        /// Bridges a System.Drawing image to WPF by encoding it as PNG into memory and decoding
        /// that; a null image yields null, leaving the Image element empty.
        /// </summary>
        private static ImageSource? ToImageSource(System.Drawing.Image? image)
        {
            if (image == null)
            {
                return null;
            }
            using var ms = new MemoryStream();
            image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            ms.Position = 0;
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad makes the decoder read the whole stream during EndInit, which is why the
            // using-scoped stream can be disposed when the method returns.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = ms;
            bitmap.EndInit();
            // Freezing makes the bitmap read-only and usable from any thread.
            bitmap.Freeze();
            return bitmap;
        }
        private void ConfigureProductLogo()
        {
            LogoBorder.Background = Brushes.Transparent;
            LogoBorder.BorderThickness = new Thickness(0);
            LogoImage.Stretch = Stretch.Uniform;
            LogoImage.Source = ToImageSource(Properties.Resources.product_logo);
        }
        private void LoadProfile(ApplicationInfoProfile profile)
        {
            // The title gets the prefix with no blank check, so an empty name shows only the
            // prefix, while the fallback label below substitutes the Unknown text.
            ProductNameLabel.Content = AboutWindow.STRINGS.TitlePrefix + profile.Product.ProductName;
            ProductNameFallbackLabel.Content = string.IsNullOrWhiteSpace(profile.Product.ProductName) ? AboutWindow.STRINGS.Unknown : profile.Product.ProductName;
            ProductIdLabel.Content = profile.Product.ProductId;
            ManufacturerLabel.Content = string.IsNullOrWhiteSpace(profile.Product.Manufacturer) ? AboutWindow.STRINGS.Unknown : profile.Product.Manufacturer;
            CopyrightLabel.Content = string.IsNullOrEmpty(profile.Product.Copyright) ? AboutWindow.STRINGS.Empty : profile.Product.Copyright;
            VersionLabel.Content = GetApplicationVersion();
            DescriptionLabel.Content = string.IsNullOrWhiteSpace(profile.Product.Description) ? AboutWindow.STRINGS.Empty : profile.Product.Description;
            // The click handlers read these runs back as the targets to open.
            DownloadUrlRun.Text = profile.Product.DownloadPageUrl;
            PrivacyUrlRun.Text = profile.Product.PrivacyPageUrl;
            EmailRun.Text = profile.Product.EmailContact;
        }
        /// <summary>
        /// Prefers ProductVersion, then FileVersion, then the Unknown text; a blank process path
        /// returns Unknown directly.
        /// </summary>
        private static String GetApplicationVersion()
        {
            var processPath = Environment.ProcessPath;
            if (String.IsNullOrWhiteSpace(processPath))
            {
                return AboutWindow.STRINGS.Unknown;
            }
            var info = FileVersionInfo.GetVersionInfo(processPath);
            var rawVersion =
                !String.IsNullOrWhiteSpace(info.ProductVersion)
                    ? info.ProductVersion
                    : !String.IsNullOrWhiteSpace(info.FileVersion)
                        ? info.FileVersion
                        : AboutWindow.STRINGS.Unknown;
            return FormatVersion(rawVersion);
        }
        private static String FormatVersion(String rawVersion)
        {
            if (String.IsNullOrWhiteSpace(rawVersion))
            {
                return AboutWindow.STRINGS.Unknown;
            }
            rawVersion = rawVersion.Trim();
            if (!Version.TryParse(
                    rawVersion,
                    out var version))
            {
                return rawVersion;
            }
            var major = version.Major;
            var minor = version.Minor;
            var build = version.Build >= 0 ? version.Build : 0;
            var revision = version.Revision >= 0 ? version.Revision : 0;
            if (revision == 0)
            {
                return $"{major}{AboutWindow.STRINGS.Dot}{minor}{AboutWindow.STRINGS.Dot}{build}";
            }
            return $"{major}{AboutWindow.STRINGS.Dot}{minor}{AboutWindow.STRINGS.Dot}{build}{AboutWindow.STRINGS.Dot}{revision}";
        }
        /// <summary>
        /// UseShellExecute lets the shell pick the registered handler for the address; a blank
        /// address returns silently and Process.Start failures are not caught here.
        /// </summary>
        private static void OpenUrl(String url)
        {
            if (String.IsNullOrWhiteSpace(url))
            {
                return;
            }
            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and reports true to the
            // caller.
            DialogResult = true;
        }
        private void OnPurchaseLinkClick(object sender, RoutedEventArgs e)
        {
            OpenUrl(DownloadUrlRun.Text);
        }
        private void OnPrivacyPolicyLinkClick(object sender, RoutedEventArgs e)
        {
            OpenUrl(PrivacyUrlRun.Text);
        }
        private void OnEmailLinkClick(object sender, RoutedEventArgs e)
        {
            // A null run text becomes empty, and the trimmed address is prefixed with
            // STRINGS.MailTo before going to the shell.
            var email = EmailRun.Text?.Trim() ?? String.Empty;
            if (String.IsNullOrWhiteSpace(email))
            {
                return;
            }
            OpenUrl(AboutWindow.STRINGS.MailTo + email);
        }
    }
}
