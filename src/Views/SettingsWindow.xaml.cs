/*
 * Edits the persisted settings: store connection, company details, logo, accent color, and the
 * licensing state. The constructor copies every setting into the controls, and values are written
 * back only when Save is clicked; Cancel closes without saving. The chosen accent color is held in
 * _selectedColor between Color_Click and Save. Activation state is read from settings on load and
 * read again when an activation window opened from here closes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using AutoOrder.Properties;

namespace AutoOrder.Views
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// A hex color without '#', matched against the radio buttons' Tag values. LoadSettings
        /// overwrites it and falls back to 212121 when nothing is saved.
        /// </summary>
        private string _selectedColor = "7F3FBF";

        /// <summary>
        /// Codes accepted by LoadActivationStatus, compared by exact, case-sensitive string
        /// equality.
        /// </summary>
        private static readonly string[] ValidLicenseCodes = {
            "KFg28A",
            "PoMD8F",
            "YnUB4C",
            "45BfxA",
            "MLkI7Z",
            "66QW12",
            "GJk3B1",
            "APLkM2",
            "547CXI"
        };

        public SettingsWindow()
        {
            InitializeComponent();
            LoadSettings();
        }

        private void LoadSettings()
        {
            TxtDomain.Text = Settings.Default.Domain;
            TxtConsumerKey.Text = Settings.Default.ConsumerKey;
            TxtConsumerSecret.Password = Settings.Default.ConsumerSecret;
            TxtCompanyName.Text = Settings.Default.CompanyName;
            TxtCompanyAddress.Text = Settings.Default.CompanyAddress;
            TxtCompanyPhone.Text = Settings.Default.CompanyPhone;
            TxtCompanyEmail.Text = Settings.Default.CompanyEmail;
            TxtIntroText.Text = Settings.Default.QuoteIntroText;
            TxtCompanyCity.Text = Settings.Default.CompanyCity;

            string logoPath = Settings.Default.CompanyLogoPath;
            // A saved path to a file that no longer exists is neither put in the text box nor
            // previewed.
            if (!string.IsNullOrEmpty(logoPath) && File.Exists(logoPath))
            {
                TxtLogoPath.Text = logoPath;
                ShowLogoPreview(logoPath);
            }

            _selectedColor = Settings.Default.AccentColor;
            if (string.IsNullOrEmpty(_selectedColor)) _selectedColor = "212121";

            // An unknown saved value checks the dark button, but _selectedColor keeps that unknown
            // value. It is saved back unchanged unless a color is clicked.
            switch (_selectedColor)
            {
                case "7F3FBF": RbPurple.IsChecked = true; break;
                case "1565C0": RbBlue.IsChecked = true; break;
                case "2E7D32": RbGreen.IsChecked = true; break;
                case "C62828": RbRed.IsChecked = true; break;
                case "E65100": RbOrange.IsChecked = true; break;
                case "212121": RbDark.IsChecked = true; break;
                default: RbDark.IsChecked = true; break;
            }

            LoadActivationStatus();
        }

        private void LoadActivationStatus()
        {
            // Activation counts only when ActivationCode is non-empty and the ActivationDate value
            // equals one of ValidLicenseCodes. In that case the activation panel is hidden and
            // nothing else is checked.
            string code = Settings.Default.ActivationDate ?? "";
            string licKey = Settings.Default.ActivationCode ?? "";
            bool isAuthorized = false;

            if (!string.IsNullOrEmpty(licKey))
            {
                foreach (var authorized in ValidLicenseCodes)
                {
                    if (code == authorized)
                    {
                        isAuthorized = true;
                        break;
                    }
                }
            }

            if (isAuthorized)
            {
                BorderActivation.Visibility = Visibility.Collapsed;
                return;
            }

            // A value starting with TRIAL: carries a Base64 date. Remaining days are 30 minus
            // whole days elapsed, so a start ten and a half days ago gives 10 and then 20
            // remaining, and 0 or less reads as expired.
            if (code.StartsWith("TRIAL:"))
            {
                string trialDateStr = Decrypt(code.Replace("TRIAL:", ""));
                if (DateTime.TryParse(trialDateStr, out DateTime trialDate))
                {
                    int remaining = 30 - (DateTime.Now - trialDate).Days;
                    TxtActivationStatus.Text = remaining > 0
                        ? $"⏳ Δοκιμαστική περίοδος — απομένουν {remaining} ημέρες."
                        : "❌ Η δοκιμαστική περίοδος έχει λήξει!";
                }
                else TxtActivationStatus.Text = "⏳ Δοκιμαστική περίοδος σε εξέλιξη.";
            }
            else TxtActivationStatus.Text = "⚠️ Η εφαρμογή δεν έχει ενεργοποιηθεί.";

            BorderActivation.Visibility = Visibility.Visible;
        }

        private void BtnActivate_Click(object sender, RoutedEventArgs e)
        {
            // The window hides rather than closes so the Closed handler can refresh the status and
            // show it again. Success is detected only through the panel collapsing after settings
            // are reread.
            this.Hide();

            var actWindow = new ActivationWindow { CalledFromSettings = true };
            actWindow.Initialize();

            actWindow.Closed += (s, args) =>
            {
                LoadActivationStatus();
                if (BorderActivation.Visibility == Visibility.Collapsed)
                    MessageBox.Show("✅ Η εφαρμογή ενεργοποιήθηκε επιτυχώς!", "Ενεργοποίηση",
                                    MessageBoxButton.OK, MessageBoxImage.Information);
                this.Show();
            };

            actWindow.Show();
        }

        private void BtnBrowseLogo_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = "Επιλογή Λογότυπου",
                Filter = "Εικόνες (*.png;*.jpg;*.jpeg;*.bmp)|*.png;*.jpg;*.jpeg;*.bmp"
            };

            if (dialog.ShowDialog() == true)
            {
                TxtLogoPath.Text = dialog.FileName;
                ShowLogoPreview(dialog.FileName);
            }
        }

        private void ShowLogoPreview(string path)
        {
            try
            {
                // OnLoad caching reads the whole image during EndInit, so the file is not kept
                // locked afterwards. A missing file, a bad image or a relative path that Uri
                // rejects throws, and the preview is simply hidden.
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(path);
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
                ImgLogoPreview.Source = bitmap;
                ImgLogoPreview.Visibility = Visibility.Visible;
            }
            catch { ImgLogoPreview.Visibility = Visibility.Collapsed; }
        }

        private void Color_Click(object sender, RoutedEventArgs e)
        {
            // Each color RadioButton carries its hex value in Tag, and clicks from any other
            // sender are ignored.
            if (sender is RadioButton rb && rb.Tag is string hex)
                _selectedColor = hex;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Every text field is trimmed before saving. Nothing is persisted until Save runs
            // here, so closing the window any other way discards edits.
            Settings.Default.Domain = TxtDomain.Text.Trim();
            Settings.Default.ConsumerKey = TxtConsumerKey.Text.Trim();
            Settings.Default.ConsumerSecret = TxtConsumerSecret.Password.Trim();
            Settings.Default.CompanyName = TxtCompanyName.Text.Trim();
            Settings.Default.CompanyAddress = TxtCompanyAddress.Text.Trim();
            Settings.Default.CompanyPhone = TxtCompanyPhone.Text.Trim();
            Settings.Default.CompanyEmail = TxtCompanyEmail.Text.Trim();
            Settings.Default.AccentColor = _selectedColor;
            Settings.Default.QuoteIntroText = TxtIntroText.Text.Trim();
            Settings.Default.CompanyCity = TxtCompanyCity.Text.Trim();
            Settings.Default.CompanyLogoPath = TxtLogoPath.Text.Trim();
            Settings.Default.Save();

            MessageBox.Show("✅ Οι ρυθμίσεις αποθηκεύτηκαν!", "Επιτυχία",
                            MessageBoxButton.OK, MessageBoxImage.Information);
            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) => this.Close();

        /// <summary>
        /// Base64-decodes the text as UTF-8 and returns an empty string for invalid input instead
        /// of throwing.
        /// </summary>
        private string Decrypt(string text)
        {
            try
            {
                var bytes = Convert.FromBase64String(text);
                return System.Text.Encoding.UTF8.GetString(bytes);
            }
            catch { return ""; }
        }
    }
}
