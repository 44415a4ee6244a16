/*
 * Presents the outcome of an update check together with the product's download page from the
 * profile. The constructor requires both inputs, themes the window, then fills labels from the
 * result, putting the EmDash text in place of a blank product name or version. The download notice
 * and button appear only when an update is available and the profile has a non-blank download URL,
 * and the logo is picked from the result's success and update flags. Opening the page reads the
 * URL from the profile again and reports any launch failure in an error message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media;
using ELDALIA.LORDEBEX.Help.Core.Profiles;
using ELDALIA.LORDEBEX.Help.Core.Services.UpdateChecker;
using ELDALIA.LORDEBEX.Help.Wpf.UI.Theming;
using System.Windows.Media.Imaging;
namespace ELDALIA.LORDEBEX.Help.Wpf.UI.Windows
{
    public partial class UpdateWindow : Window
    {
        private readonly UpdateCheckResult _result;
        private readonly ApplicationInfoProfile _profile;
        public UpdateWindow(UpdateCheckResult result, ApplicationInfoProfile profile)
        {
            _result = result ?? throw new ArgumentNullException(nameof(result));
            _profile = profile ?? throw new ArgumentNullException(nameof(profile));
            InitializeComponent();
            ThemeManager.ApplyTheme(this);
            // LoadResult touches named elements, so it must run after InitializeComponent.
            LoadResult();
        }
        private void LoadResult()
        {
            TitleLabel.Content = _result.Title;
            ProductNameLabel.Content = !String.IsNullOrWhiteSpace(_result.ProductName) ? _result.ProductName : AboutWindow.STRINGS.EmDash;
            LocalVersionLabel.Content = !String.IsNullOrWhiteSpace(_result.LocalVersion) ? _result.LocalVersion : AboutWindow.STRINGS.EmDash;
            RemoteVersionLabel.Content = !String.IsNullOrWhiteSpace(_result.RemoteVersion) ? _result.RemoteVersion : AboutWindow.STRINGS.EmDash;
            MessageLabel.Content = _result.Message;
            var downloadUrl = _profile.Product.DownloadPageUrl;
            DownloadUrlRun.Text = downloadUrl;
            // Example: UpdateAvailable true with a download URL of "  " gives false, so both the
            // notice and the button are collapsed and no dead link is offered.
            var showLink = _result.UpdateAvailable && !String.IsNullOrWhiteSpace(downloadUrl);
            UpdateNotice.Visibility = showLink ? Visibility.Visible : Visibility.Collapsed;
            DownloadButton.Visibility = showLink ? Visibility.Visible : Visibility.Collapsed;
            ConfigureLogo();
        }
        private static ImageSource? ToImageSource(System.Drawing.Image? image)
        {
            if (image == null)
            {
                return null;
            }
            // The PNG round trip plus OnLoad caching lets the stream be disposed once the bitmap
            // is built, and Freeze makes it read-only.
            using var ms = new MemoryStream();
            image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            ms.Position = 0;
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = ms;
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }
        private void ConfigureLogo()
        {
            LogoBorder.Background = Brushes.Transparent;
            LogoBorder.BorderThickness = new Thickness(0);
            LogoImage.Stretch = Stretch.Uniform;
            // Priority is failure, then update available, then plain info; only the info branch
            // collapses the image when its resource is null, and the other branches leave
            // visibility unchanged.
            if (!_result.Success)
            {
                LogoImage.Source = ToImageSource(Properties.Resources.logo_error);
            }
            else if (_result.UpdateAvailable)
            {
                LogoImage.Source = ToImageSource(Properties.Resources.logo_question);
            }
            else
            {
                LogoImage.Source = ToImageSource(Properties.Resources.logo_info);
                LogoImage.Visibility = LogoImage.Source == null
                    ? Visibility.Collapsed
                    : Visibility.Visible;
            }
        }
        private void OnOpenDownloadClick(object sender, RoutedEventArgs e)
        {
            OpenDownloadPage();
        }
        private void OpenDownloadPage()
        {
            // The URL is read from the profile, the same source that filled DownloadUrlRun and
            // decided whether the button is visible.
            var url = _profile.Product.DownloadPageUrl;
            if (String.IsNullOrWhiteSpace(url))
            {
                return;
            }
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                // ex.ToString shows the exception type, message and stack trace in the box.
                MessageBox.Show(ex.ToString(), AboutWindow.STRINGS.UpdateCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog and returns true from ShowDialog.
            DialogResult = true;
        }
    }
}
