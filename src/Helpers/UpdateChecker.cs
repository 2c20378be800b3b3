/*
 * Checks a remote plain-text version number against the running assembly's version and, if it is
 * newer and the user agrees, replaces the executable in place. CheckAndUpdateAsync does the quick
 * version check and the Yes/No prompt, then hands a long-timeout HttpClient to
 * DownloadUpdateAsync. That method writes the new binary beside the current one, keeps a backup,
 * and starts a batch script that swaps the files once the app has shut down. A false result means
 * no update is under way, and true comes back only after Shutdown has been requested.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace AutoOrder.Helpers
{
    public class UpdateChecker
    {
        private const string VersionUrl = "https://vendor.example/updates/autoorder/curversion.txt";
        private const string UpdateUrl = "https://vendor.example/updates/autoorder/autoorder.exe";

        /// <summary>
        /// Returns false quietly on any network or parse failure, on a version that is not newer,
        /// or when the user answers No. Version compares component by component, so 1.10.0 counts
        /// as newer than 1.9.0.
        /// </summary>
        public async Task<bool> CheckAndUpdateAsync()
        {
            try
            {
                var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;

                using var client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(10);

                // The text is trimmed because a trailing newline in the file would make
                // Version.TryParse fail.
                var latestVersionText = (await client.GetStringAsync(VersionUrl)).Trim();

                if (!Version.TryParse(latestVersionText, out Version latestVersion))
                    return false;

                if (latestVersion <= currentVersion)
                    return false;

                var result = MessageBox.Show(
                    $"Υπάρχει νέα έκδοση ({latestVersionText})!\n" +
                    $"Τρέχουσα έκδοση: {currentVersion}\n\n" +
                    $"Θέλετε να κάνετε ενημέρωση τώρα;",
                    "Διαθέσιμη Ενημέρωση",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Information
                );

                if (result == MessageBoxResult.No)
                    return false;

                // Η λήψη του .exe θέλει περισσότερο χρόνο από τον έλεγχο της έκδοσης
                using var downloadClient = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };
                // DownloadUpdateAsync catches and reports its own errors, so the catch below only
                // hides failures from the version check and the prompt.
                return await DownloadUpdateAsync(downloadClient);
            }
            catch
            {
                // Αν αποτύχει, συνεχίζει κανονικά χωρίς να ενοχλεί τον χρήστη
                return false;
            }
        }

        private async Task<bool> DownloadUpdateAsync(HttpClient client)
        {
            try
            {
                // Paths
                string currentExePath = Assembly.GetExecutingAssembly().Location
                    .Replace(".dll", ".exe");
                // Location is rewritten from .dll to .exe so the backup and the move act on the
                // executable next to the assembly. All three paths sit in that same folder.
                string currentDir = Path.GetDirectoryName(currentExePath);
                string oldExePath = Path.Combine(currentDir, "autoorder-old.exe");
                string newExePath = Path.Combine(currentDir, "autoorder-new.exe");

                // Κατέβασε το νέο .exe
                byte[] newExe = await client.GetByteArrayAsync(UpdateUrl);
                // The new binary goes to a separate file because the running executable is locked
                // while the process is alive and cannot be overwritten yet.
                await File.WriteAllBytesAsync(newExePath, newExe);

                // Σβήσε το παλιό backup αν υπάρχει
                if (File.Exists(oldExePath))
                    File.Delete(oldExePath);

                // Batch script που:
                // 1. Περιμένει να κλείσει το πρόγραμμα
                // 2. Αντικαθιστά το παλιό exe με το νέο
                // 3. Ξεκινάει το νέο exe
                // 4. Σβήνει τον εαυτό του
                string batchPath = Path.Combine(currentDir, "update.bat");
                // The two-second timeout gives the process time to exit after Shutdown so that
                // move /y can overwrite the executable. %~f0 expands to the script's own full
                // path, so the last line deletes the batch file.
                string batchScript = $@"
@echo off
timeout /t 2 /nobreak > nul
move /y ""{newExePath}"" ""{currentExePath}""
start """" ""{currentExePath}""
del ""%~f0""
";
                await File.WriteAllTextAsync(batchPath, batchScript);

                // Backup του παλιού exe
                File.Copy(currentExePath, oldExePath, overwrite: true);

                // Ξεκίνα το batch και κλείσε τώρα
                Process.Start(new ProcessStartInfo
                {
                    FileName = batchPath,
                    UseShellExecute = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                });

                MessageBox.Show(
                    "Η ενημέρωση ολοκληρώθηκε!\nΗ εφαρμογή θα επανεκκινήσει αυτόματα.",
                    "Ενημέρωση",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );

                // Shutdown releases the file lock the batch script is waiting on, and returning
                // true tells the caller an update is in progress.
                Application.Current.Shutdown();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Σφάλμα κατά την ενημέρωση:\n" + ex.Message,
                    "Σφάλμα",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
                return false;
            }
        }
    }
}
