/*
 * On startup, runs an update check first and stops if an update was applied; otherwise it picks
 * the login window or the activation window from stored settings. Activation state lives in two
 * settings: ActivationDate holds either "TRIAL:" plus a Base64-encoded start date or a
 * six-character license code, and ActivationCode holds a Base64-encoded value. WooService is a
 * shared static slot that LoginWindow fills after a successful connection test and that MainWindow
 * reads for product searches.
 */
using System;
using System.Data;
using System.Text;
using System.Windows;
using AutoOrder.Services;
using AutoOrder.Properties;
using AutoOrder.Views;

namespace AutoOrder
{
    public partial class App : Application
    {
        /// <summary>
        /// Stays null until LoginWindow sets it after a passing connection test, so any code
        /// reading it must run after login.
        /// </summary>
        public static AutoOrderService WooService { get; set; }

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Έλεγχος για ενημερώσεις
            var updateChecker = new Helpers.UpdateChecker();
            bool updated = await updateChecker.CheckAndUpdateAsync();
            // When the checker reports that it applied an update, startup returns without opening
            // any window.
            if (updated) return;

            if (IsActivated())
            {
                new LoginWindow().Show();
            }
            else
            {
                // ΔΗΜΙΟΥΡΓΟΥΜΕ ΚΑΙ ΕΜΦΑΝΙΖΟΥΜΕ ΤΟ ACTIVATION WINDOW
                var activationWindow = new ActivationWindow();
                // Must run before Show: with CalledFromSettings false it checks the stored
                // activation and may open the login window and close itself at once.
                activationWindow.Initialize();
                activationWindow.Show();
            }
        }

        /// <summary>
        /// Same entries as ActivationWindow.ValidLicenseCodes; the two lists must be kept equal or
        /// an install activated there fails here.
        /// </summary>
        private static readonly string[] ValidLicenseCodes = { "KFg28A", "PoMD8F", "YnUB4C", "45BfxA", "MLkI7Z", "66QW12","GJk3B1","APLkM2","547CXI" };

        /// <summary>
        /// Returns true only for an unexpired trial or for a stored license code found in
        /// ValidLicenseCodes; every other state returns false.
        /// </summary>
        private bool IsActivated()
        {
            string code = Settings.Default.ActivationCode ?? "";
            string activationStored = Settings.Default.ActivationDate ?? "";

            // Αν δεν έχει τίποτα αποθηκευμένο
            if (string.IsNullOrEmpty(activationStored))
                return false;

            // Έλεγχος αν είναι η δοκιμαστική περίοδος (TRIAL:)
            if (activationStored.StartsWith("TRIAL:"))
            {
                string encrypted = activationStored.Replace("TRIAL:", "");
                string trialDateStr = Decrypt(encrypted);

                if (DateTime.TryParse(trialDateStr, out DateTime trialStart))
                {
                    // Example: a trial started 10 days and 5 hours ago gives Days 10 and daysLeft
                    // 20, so true; after 30 full days daysLeft is 0, so false.
                    int daysLeft = 30 - (DateTime.Now - trialStart).Days;
                    return daysLeft > 0;
                }
                return false;
            }

            // Έλεγχος αν ο κωδικός είναι αποθηκευμένος
            if (!string.IsNullOrEmpty(code))
            {
                // Αποκωδικοποιούμε τον αποθηκευμένο κωδικό
                string storedDecrypted = Decrypt(code);
                // A stored code that is not valid Base64 decodes to an empty string and fails
                // here.
                if (string.IsNullOrEmpty(storedDecrypted))
                    return false;

                // Έλεγχος αν ο κωδικός είναι στη λίστα
                foreach (string validCode in ValidLicenseCodes)
                {
                    // Compares ActivationDate, not the decoded code, because ProcessActivationCode
                    // stores the license code in ActivationDate.
                    if (activationStored == validCode)
                        return true;
                }
            }

            return false;
        }

        private string Decrypt(string text)
        {
            // Returns an empty string on malformed Base64 instead of throwing, so callers treat it
            // as not activated.
            try { return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(text)); }
            catch { return ""; }
        }
    }
}
