/*
 * Collects a shop domain, consumer key and consumer secret, tests them through AutoOrderService,
 * and on success publishes the service in App.WooService and replaces itself with MainWindow.
 * Saved credentials trigger an automatic connection attempt from the constructor; if it fails, the
 * fields stay filled for a manual retry. Only credentials that pass the test are written to
 * settings.
 */
using AutoOrder.Services;
using AutoOrder.Properties;
using System;
using System.Windows;
using System.Windows.Media;

namespace AutoOrder.Views
{
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
            LoadSavedSettings();
        }

        /// <summary>
        /// Fills the fields from settings, then auto-connects only when all three stored values are
        /// non-empty.
        /// </summary>
        private void LoadSavedSettings()
        {
            TxtDomain.Text = Settings.Default.Domain;
            TxtConsumerKey.Text = Settings.Default.ConsumerKey;
            TxtConsumerSecret.Password = Settings.Default.ConsumerSecret;

            // Αυτόματη σύνδεση αν υπάρχουν αποθηκευμένα στοιχεία
            if (!string.IsNullOrEmpty(Settings.Default.Domain) &&
                !string.IsNullOrEmpty(Settings.Default.ConsumerKey) &&
                !string.IsNullOrEmpty(Settings.Default.ConsumerSecret))
            {
                TxtStatus.Text = "⏳ Αυτόματη σύνδεση...";
                TxtStatus.Foreground = Brushes.Gray;
                // Not awaited, so the constructor returns while the test runs and the window may
                // already be shown when it finishes.
                AutoConnect();
            }
        }

        /// <summary>
        /// Builds the service from stored settings, not from the text boxes, so edits made during
        /// the attempt are ignored.
        /// </summary>
        private async void AutoConnect()
        {
            // The connect button stays disabled until the test finishes, so a manual attempt
            // cannot run alongside it.
            BtnConnect.IsEnabled = false;
            var service = new AutoOrderService(
                Settings.Default.Domain,
                Settings.Default.ConsumerKey,
                Settings.Default.ConsumerSecret);

            bool connected = await service.TestConnectionAsync();

            if (connected)
            {
                App.WooService = service;
                new MainWindow().Show();
                this.Close();
            }
            else
            {
                TxtStatus.Text = "⚠️ Αυτόματη σύνδεση απέτυχε. Εισάγετε τα στοιχεία χειροκίνητα.";
                TxtStatus.Foreground = Brushes.OrangeRed;
                BtnConnect.IsEnabled = true;
            }
        }

        private async void BtnConnect_Click(object sender, RoutedEventArgs e)
        {
            string domain = TxtDomain.Text.Trim();
            string ck = TxtConsumerKey.Text.Trim();
            string cs = TxtConsumerSecret.Password.Trim();

            // All three trimmed inputs must be non-empty; otherwise the attempt stops before any
            // network call.
            if (string.IsNullOrEmpty(domain) || string.IsNullOrEmpty(ck) || string.IsNullOrEmpty(cs))
            {
                TxtStatus.Text = "⚠️ Συμπλήρωσε όλα τα πεδία.";
                TxtStatus.Foreground = Brushes.OrangeRed;
                return;
            }

            BtnConnect.IsEnabled = false;
            TxtStatus.Text = "⏳ Σύνδεση...";
            TxtStatus.Foreground = Brushes.Gray;

            var service = new AutoOrderService(domain, ck, cs);
            bool connected = await service.TestConnectionAsync();

            if (connected)
            {
                // Αποθήκευση στα settings
                Settings.Default.Domain = domain;
                Settings.Default.ConsumerKey = ck;
                Settings.Default.ConsumerSecret = cs;
                // Saved only after a passing test, so failing credentials never replace working
                // ones in settings.
                Settings.Default.Save();

                App.WooService = service;
                TxtStatus.Text = "✅ Επιτυχής σύνδεση!";
                TxtStatus.Foreground = Brushes.Green;
                // The 800 ms pause keeps the success message visible before the switch; Task.Delay
                // does not block the UI thread.
                await System.Threading.Tasks.Task.Delay(800);
                new MainWindow().Show();
                this.Close();
            }
            else
            {
                TxtStatus.Text = "❌ Αποτυχία σύνδεσης. Έλεγξε τα στοιχεία σου.";
                TxtStatus.Foreground = Brushes.Red;
                BtnConnect.IsEnabled = true;
            }
        }
    }
}
