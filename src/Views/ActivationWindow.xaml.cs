/*
 * Gates use of the app behind either a 30-day trial or a license code confirmed by a remote
 * server. The constructor reads the system volume's serial number; Initialize then checks stored
 * activation and skips straight to login when it is still valid. Activating posts the typed code
 * and the serial, keeps the reply up to the first '!', and accepts it only when its first six
 * characters are a listed license code and the rest equals the serial remapped character by
 * character. Success stores the Base64 serial in ActivationCode and the license code in
 * ActivationDate; a trial stores "TRIAL:" plus a Base64 date in ActivationDate.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Media;
using AutoOrder.Properties;

namespace AutoOrder.Views
{
    public partial class ActivationWindow : Window
    {
        /// <summary>
        /// When true, Initialize skips the stored-activation check and success only closes this
        /// window without opening a LoginWindow.
        /// </summary>
        public bool CalledFromSettings { get; set; }

        /// <summary>
        /// Unsigned decimal form of the volume serial.
        /// </summary>
        private string _serialNumber = "";
        /// <summary>
        /// Signed form of the serial, used in the server request, the expected-code mapping and the
        /// stored ActivationCode. A serial above int.MaxValue wraps negative, e.g. 4294967295
        /// becomes "-1", which is why the mapping also handles '-'. Stays empty if the read fails.
        /// </summary>
        private string _serialForDisplay = "";
        /// <summary>
        /// Must stay equal to App.ValidLicenseCodes so that both startup checks agree.
        /// </summary>
        private static readonly string[] ValidLicenseCodes = { "KFg28A", "PoMD8F", "YnUB4C", "45BfxA", "MLkI7Z", "66QW12", "GJk3B1", "APLkM2", "547CXI" };

        public ActivationWindow()
        {
            InitializeComponent();
            LoadSerial();
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetVolumeInformation(string rootPathName, StringBuilder volumeNameBuffer, int volumeNameSize,
            out uint volumeSerialNumber, out uint maximumComponentLength, out uint fileSystemFlags,
            StringBuilder fileSystemNameBuffer, int fileSystemNameSize);

        /// <summary>
        /// Reads the serial of the volume that holds the system directory; any failure is swallowed
        /// and leaves both fields empty, which later blocks activation with an error message.
        /// </summary>
        private void LoadSerial()
        {
            // Σειριακός αριθμός του δίσκου συστήματος· αν δεν διαβαστεί, μένουν κενά
            try
            {
                string root = Path.GetPathRoot(Environment.SystemDirectory);
                if (GetVolumeInformation(root, null, 0, out uint serial, out _, out _, null, 0))
                {
                    _serialNumber = serial.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    _serialForDisplay = ((int)serial).ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch { }
        }

        /// <summary>
        /// Kept out of the constructor so that CalledFromSettings, set after construction, is
        /// already known when the check runs.
        /// </summary>
        public void Initialize()
        {
            // Αυτή η μέθοδος καλείται μετά την κατασκευή
            if (!CalledFromSettings)
            {
                CheckExistingActivation();
            }
        }

        /// <summary>
        /// Unlike App.IsActivated, this also requires the decoded ActivationCode to equal this
        /// machine's current serial. When nothing matches, the method returns and the window stays
        /// open for the user.
        /// </summary>
        private void CheckExistingActivation()
        {
            string code = Settings.Default.ActivationCode;
            string activationStored = Settings.Default.ActivationDate;

            // Έλεγχος αν είναι η δοκιμαστική περίοδος (TRIAL:)
            if (!string.IsNullOrEmpty(activationStored) && activationStored.StartsWith("TRIAL:"))
            {
                string encrypted = activationStored.Replace("TRIAL:", "");
                string trialDateStr = Decrypt(encrypted);

                if (DateTime.TryParse(trialDateStr, out DateTime trialStart))
                {
                    int daysLeft = 30 - (DateTime.Now - trialStart).Days;
                    if (daysLeft > 0)
                    {
                        OpenMainApp();
                        return;
                    }
                }
                // An expired or unparsable trial returns here without any license-code check.
                return;
            }

            // Έλεγχος αν υπάρχει αποθηκευμένος κωδικός
            if (!string.IsNullOrEmpty(code))
            {
                string storedCode = Decrypt(code);
                if (!string.IsNullOrEmpty(storedCode) && storedCode == _serialForDisplay)
                {
                    // Έλεγχος αν το LicenseCode είναι στη λίστα
                    foreach (string validCode in ValidLicenseCodes)
                    {
                        if (activationStored == validCode)
                        {
                            OpenMainApp();
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both buttons are disabled during the request; every failure path enables them again,
        /// while success leaves them off because the window closes.
        /// </summary>
        private async void BtnActivate_Click(object sender, RoutedEventArgs e)
        {
            string licenseCode = TxtCode.Text.Trim();

            if (string.IsNullOrEmpty(licenseCode))
            {
                ShowStatus("⚠️ Εισάγετε κωδικό ενεργοποίησης.", Colors.OrangeRed);
                return;
            }

            if (string.IsNullOrEmpty(_serialForDisplay))
            {
                ShowStatus("❌ Δεν ήταν δυνατή η ανάγνωση του σειριακού αριθμού.", Colors.Red);
                return;
            }

            BtnActivate.IsEnabled = false;
            BtnTrial.IsEnabled = false;
            ShowStatus("⏳ Επικοινωνία με τον server...", Colors.Gray);

            try
            {
                // The typed code goes in the "serial" field and the machine serial in the "code"
                // field.
                string data = $"serial={licenseCode}&code={_serialForDisplay}";
                string url = "http://activation.example/activation/checkserial.aspx";

                using (HttpClient client = new HttpClient())
                {
                    // After 10 seconds the request is cancelled and the exception lands in the
                    // catch below.
                    client.Timeout = TimeSpan.FromSeconds(10);
                    HttpContent content = new StringContent(data, Encoding.Default, "application/x-www-form-urlencoded");
                    HttpResponseMessage response = await client.PostAsync(url, content);
                    string resultRaw = await response.Content.ReadAsStringAsync();

                    // Only text before the first '!' counts, e.g. a reply "ABC=!x" becomes "ABC=".
                    string result = resultRaw.Split('!')[0].Trim();

                    // A trailing '=' marks an accepted reply and is stripped before checking; any
                    // other reply is shown, cut to at most 50 characters.
                    if (result.EndsWith("="))
                    {
                        string mCode = result.Substring(0, result.Length - 1);
                        ProcessActivationCode(mCode);
                        return;
                    }

                    ShowStatus("❌ " + result.Substring(0, Math.Min(50, result.Length)), Colors.Red);
                    BtnActivate.IsEnabled = true;
                    BtnTrial.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                ShowStatus("❌ Σφάλμα σύνδεσης: " + ex.Message, Colors.Red);
                BtnActivate.IsEnabled = true;
                BtnTrial.IsEnabled = true;
            }
        }

        private void ProcessActivationCode(string mCode)
        {
            if (string.IsNullOrEmpty(_serialForDisplay))
            {
                ShowStatus("❌ Δεν ήταν δυνατή η ανάγνωση του σειριακού αριθμού.", Colors.Red);
                BtnActivate.IsEnabled = true;
                BtnTrial.IsEnabled = true;
                return;
            }

            string expectedCode = "";

            // Each digit and '-' maps to one fixed character and any other character is skipped,
            // so a numeric serial yields a code of the same length.
            foreach (char ch in _serialForDisplay)
            {
                switch (ch)
                {
                    case '0': expectedCode += "0"; break;
                    case '1': expectedCode += "Z"; break;
                    case '2': expectedCode += "x"; break;
                    case '3': expectedCode += "K"; break;
                    case '4': expectedCode += "m"; break;
                    case '5': expectedCode += "X"; break;
                    case '6': expectedCode += "B"; break;
                    case '7': expectedCode += "a"; break;
                    case '8': expectedCode += "A"; break;
                    case '9': expectedCode += "T"; break;
                    case '-': expectedCode += "L"; break;
                }
            }

            // A reply shorter than six characters gives an empty licenseCode that matches no list
            // entry; exactly six gives an empty receivedCode that cannot equal a non-empty
            // expectedCode.
            string licenseCode = mCode.Length >= 6 ? mCode.Substring(0, 6) : "";
            string receivedCode = mCode.Length > 6 ? mCode.Substring(6) : "";

            // Έλεγχος αν ο κωδικός είναι στη λίστα ΚΑΙ αν ο secret code ταιριάζει
            bool isValidLicense = false;
            foreach (string validCode in ValidLicenseCodes)
            {
                if (licenseCode == validCode)
                {
                    isValidLicense = true;
                    break;
                }
            }

            // All three conditions must hold; if any fails, nothing is saved and the buttons are
            // enabled again.
            if (!string.IsNullOrEmpty(expectedCode) && receivedCode == expectedCode && isValidLicense)
            {
                // Saves the Base64 serial so CheckExistingActivation can compare it on later
                // starts; the license code goes into ActivationDate, which both startup checks
                // look up in the list.
                Settings.Default.ActivationCode = Encrypt(_serialForDisplay);
                Settings.Default.ActivationDate = licenseCode;
                Settings.Default.Save();

                ShowStatus("✅ Ο κωδικός έγινε δεκτός!", Colors.Green);
                System.Threading.Thread.Sleep(1000);
                OpenMainApp();
            }
            else
            {
                ShowStatus("❌ Ο κωδικός δεν έγινε δεκτός.", Colors.Red);
                BtnActivate.IsEnabled = true;
                BtnTrial.IsEnabled = true;
            }
        }

        /// <summary>
        /// An existing unexpired trial opens the app and shows the days left; an expired one
        /// disables the trial button; with no trial, or an unparsable date, the user is asked to
        /// start a new one, which overwrites ActivationDate.
        /// </summary>
        private void BtnTrial_Click(object sender, RoutedEventArgs e)
        {
            string activationStored = Settings.Default.ActivationDate;

            // Έλεγχος αν έχει ήδη ξεκινήσει δοκιμαστική περίοδος
            if (!string.IsNullOrEmpty(activationStored) && activationStored.StartsWith("TRIAL:"))
            {
                string encrypted = activationStored.Replace("TRIAL:", "");
                string trialDateStr = Decrypt(encrypted);

                if (DateTime.TryParse(trialDateStr, out DateTime trialStart))
                {
                    int daysLeft = 30 - (DateTime.Now - trialStart).Days;
                    if (daysLeft <= 0)
                    {
                        ShowStatus("❌ Η δοκιμαστική περίοδος έχει λήξει.", Colors.Red);
                        BtnTrial.IsEnabled = false;
                        return;
                    }
                    else
                    {
                        ShowStatus($"✅ Απομένουν {daysLeft} ημέρες.", Colors.Orange);
                        System.Threading.Thread.Sleep(800);
                        OpenMainApp();
                        return;
                    }
                }
            }

            // Ξεκινάμε νέα δοκιμαστική περίοδο
            MessageBoxResult result = MessageBox.Show(
                "Η δοκιμαστική περίοδος είναι 30 ημέρες.\nΜετά θα χρειαστείτε κωδικό ενεργοποίησης.\n\nΘέλετε να συνεχίσετε;",
                "Δοκιμαστική Περίοδος", MessageBoxButton.YesNo, MessageBoxImage.Information);

            // On Yes, today's date as "yyyy-MM-dd" is Base64-encoded after "TRIAL:", the form that
            // DateTime.TryParse reads back in later checks.
            if (result == MessageBoxResult.Yes)
            {
                // Αποθηκεύουμε την ημερομηνία κρυπτογραφημένη
                Settings.Default.ActivationDate = "TRIAL:" + Encrypt(DateTime.Now.ToString("yyyy-MM-dd"));
                Settings.Default.Save();
                ShowStatus("✅ Δοκιμαστική περίοδος 30 ημερών ξεκίνησε!", Colors.Green);
                System.Threading.Thread.Sleep(800);
                OpenMainApp();
            }
        }

        /// <summary>
        /// When opened from settings it only closes, leaving the caller's window in control.
        /// </summary>
        private void OpenMainApp()
        {
            if (!CalledFromSettings)
            {
                new LoginWindow().Show();
            }
            this.Close();
        }

        private void ShowStatus(string message, Color color)
        {
            TxtStatus.Text = message;
            TxtStatus.Foreground = new SolidColorBrush(color);
        }

        /// <summary>
        /// Encrypt and Decrypt are UTF-8 Base64 encode and decode; Decrypt returns an empty string
        /// on input it cannot decode.
        /// </summary>
        private string Encrypt(string text)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(bytes);
        }

        private string Decrypt(string text)
        {
            try { return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(text)); }
            catch { return ""; }
        }
    }
}
