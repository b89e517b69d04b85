/*
 * Drives the backup program's libraries in one pass from the command line. It builds a one-year
 * licence key bound to this machine's disk serial and checks it. It saves, reloads and clears a
 * sample progress record of a half-finished backup. It then stores the SMTP and notification
 * settings before any mail goes out, sends a test mail and the success, failure and missed-backup
 * notifications, and finally prints the size of the SOLDANO assembly file.
 */
using System;
using System.Threading.Tasks;
using MyLicenseLib;
using SOLDANO;
using SOLDANO.Properties;

namespace Example
{
    /// <summary>
    /// Uses both libraries as the backup program does: a licence key for this machine, the
    /// progress record of a backup, and the e-mail notifications.
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // Exactly three arguments are required; any other count prints the usage text and
            // exits with 2, while a complete run returns 0.
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Usage: Example <recipient e-mail> <licence owner> <secret>");
                return 2;
            }
            string recipient = args[0];
            string owner = args[1];
            string secret = args[2];

            // Bu makinenin disk seri numarasına bağlı, bir yıl geçerli lisans anahtarı
            string serial = HardwareInfo.GetHardDriveSerialNumber();
            var license = new License { ExpirationDate = DateTime.Now.AddYears(1), ProductName = "Backup", Owner = owner, HardwareID = serial };
            // The same secret is handed to ValidateKey below, so the printed result shows whether
            // a freshly built key for this machine passes.
            string key = license.GenerateKey(secret);
            Console.WriteLine($"Disk serial: {serial}");
            Console.WriteLine($"Licence key: {key}");
            Console.WriteLine($"Key valid: {License.ValidateKey(key, secret)}");

            // Yarıda kalan bir yedeklemenin durumu: kaydet, geri yükle, temizle
            var state = new BackupState
            {
                JobId = Guid.NewGuid().ToString(),
                StartTime = DateTime.Now,
                TargetDatabases = { "Sales", "Stock" },
                CurrentStep = "Upload",
                CompletedDatabases = { "Sales", "Stock" },
                CreatedZipFiles = { "Sales.zip", "Stock.zip" },
                UploadedFiles = { "Sales.zip" }
            };
            // Saving and then loading means the printed values are what came back from storage,
            // not the object built above; after ClearState the next load is expected to give null,
            // printed as none.
            BackupStateManager.SaveState(state);
            BackupState loaded = BackupStateManager.LoadState();
            Console.WriteLine($"Loaded state: job {loaded.JobId}, step {loaded.CurrentStep}, databases {string.Join(", ", loaded.CompletedDatabases)}, zips {string.Join(", ", loaded.CreatedZipFiles)}, uploaded {string.Join(", ", loaded.UploadedFiles)}");
            BackupStateManager.ClearState();
            Console.WriteLine($"State after clear: {(BackupStateManager.LoadState() == null ? "none" : "still there")}");

            // Ayarlar ekranının yaptığı gibi
            Settings.Default.SmtpHost = "localhost";
            Settings.Default.EmailNotificationEnabled = true;
            Settings.Default.EmailNotificationRecipient = recipient;
            Settings.Default.SqlInstance = @"localhost\SQLEXPRESS";
            Settings.Default.Save();

            // The test mail goes straight to the recipient argument, and its bool result is
            // printed.
            Console.WriteLine($"Test mail sent: {await EmailService.SendTestEmailAsync(recipient)}");
            DateTime endTime = DateTime.Now;
            // Start lies 26 hours 5 minutes before end, so the reported duration is longer than
            // one day.
            DateTime startTime = endTime.AddHours(-26).AddMinutes(-5);
            // Both lists are passed as ready HTML fragments, here joined with <br/>.
            await EmailService.SendSuccessEmailAsync("Sales<br/>Stock", "Sales.zip<br/>Stock.zip", startTime, endTime, "Yüklendi");
            // The empty second list is the case that the failure-mail test expects to drop its
            // section.
            await EmailService.SendFailureEmailAsync("Stock: disk dolu", "", startTime, endTime);
            // The missed run is given as 02:00 today.
            await EmailService.SendMissedBackupEmailAsync(DateTime.Today.AddHours(2));
            Console.WriteLine("Success, failure and missed-backup notifications handed to SMTP (they return nothing; failures go to the log)");

            // The assembly that holds EmailService serves only as an existing file whose size can
            // be shown.
            string file = typeof(EmailService).Assembly.Location;
            Console.WriteLine($"Size of SOLDANO.dll: {EmailService.GetFriendlyFileSize(file)}");
            return 0;
        }
    }
}
