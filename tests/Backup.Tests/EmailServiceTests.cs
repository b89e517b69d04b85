/*
 * Sends each kind of notification through EmailService to the mail server started by
 * MailServerFixture, then reads the saved .eml file back with MimeKit to check the recipient,
 * subject and HTML body. The fixture is shared, but the constructor runs before every test: it
 * empties the mail folder and resets the notification settings, so each test sees only the mail it
 * sent. The last test checks the size text for a missing file and two real ones.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MimeKit;
using SOLDANO;
using SOLDANO.Properties;
using Xunit;

namespace Backup.Tests
{
    public class EmailServiceTests : IClassFixture<MailServerFixture>
    {
        private readonly MailServerFixture mail;

        public EmailServiceTests(MailServerFixture mail)
        {
            this.mail = mail;
            // xUnit builds a new instance of this class for each test, so this clean-up runs
            // before every test while the server keeps running.
            foreach (string file in Directory.GetFiles(mail.MailFolder, "*.eml"))
                File.Delete(file);
            Settings.Default.EmailNotificationEnabled = true;
            Settings.Default.EmailNotificationRecipient = "admin@example.com";
            // A distinctive instance name lets the success mail be searched for it.
            Settings.Default.SqlInstance = @"DBHOST\SQLEXPRESS";
        }

        private MimeMessage ReceivedMail()
        {
            // Assert.Single fails the test when no mail or more than one mail was saved.
            return MimeMessage.Load(Assert.Single(Directory.GetFiles(mail.MailFolder, "*.eml")));
        }

        [Fact]
        public async Task SuccessMailShowsServerListsAndTotalHours()
        {
            var start = new DateTime(2026, 12, 1, 22, 0, 0);
            // The run lasts 26 hours 5 minutes and the body is expected to show 26:05:00, so the
            // duration must be written in total hours rather than wrapping at one day.
            await EmailService.SendSuccessEmailAsync("<li>Sales</li>", "<li>Sales.zip</li>", start, start.AddHours(26).AddMinutes(5), "Yüklendi");

            MimeMessage message = ReceivedMail();
            Assert.Equal("admin@example.com", message.To.Mailboxes.Single().Address);
            Assert.Contains("Başarılı Yedekleme Bildirimi", message.Subject);
            Assert.Contains(@"<td>DBHOST\SQLEXPRESS</td>", message.HtmlBody);
            Assert.Contains("<li>Sales</li>", message.HtmlBody);
            Assert.Contains("<li>Sales.zip</li>", message.HtmlBody);
            Assert.Contains("<td>26:05:00</td>", message.HtmlBody);
        }

        [Fact]
        public async Task FailureMailShowsOnlyNonEmptySections()
        {
            // The empty upload-error list is expected to leave its whole section out, while the
            // SQL section still appears.
            await EmailService.SendFailureEmailAsync("<li>Sales: disk dolu</li>", "", DateTime.Now.AddMinutes(-5), DateTime.Now);

            string body = ReceivedMail().HtmlBody;
            Assert.Contains("SQL / Veritabanı Hataları", body);
            Assert.Contains("<li>Sales: disk dolu</li>", body);
            Assert.DoesNotContain("Buluta Yükleme Hataları", body);
        }

        [Fact]
        public async Task MissedBackupMailNamesScheduledTime()
        {
            await EmailService.SendMissedBackupEmailAsync(new DateTime(2026, 12, 10, 2, 30, 0));

            // The subject is expected to end with the scheduled time in dd.MM.yyyy HH:mm form, so
            // 10 December 2026 02:30 gives 10.12.2026 02:30.
            Assert.EndsWith("Kaçırıldı! - 10.12.2026 02:30", ReceivedMail().Subject);
        }

        [Fact]
        public async Task TestMailGoesOutWhileNotificationsAreOff()
        {
            // Turning notifications off must not stop the test mail, which goes to its own address
            // argument.
            Settings.Default.EmailNotificationEnabled = false;

            Assert.True(await EmailService.SendTestEmailAsync("ops@example.com"));
            Assert.Equal("ops@example.com", ReceivedMail().To.Mailboxes.Single().Address);
        }

        [Fact]
        public async Task NothingIsSentWhenOffBlankOrInvalid()
        {
            Settings.Default.EmailNotificationEnabled = false;
            // Three sends must each return false: notifications off, a recipient of only spaces,
            // and a raw send to a malformed address; the final check shows that none of them
            // reached the server.
            Assert.False(await EmailService.SendEmailAsync("Konu", "<p>Gövde</p>"));

            Settings.Default.EmailNotificationEnabled = true;
            Settings.Default.EmailNotificationRecipient = "  ";
            Assert.False(await EmailService.SendEmailAsync("Konu", "<p>Gövde</p>"));

            Assert.False(await EmailService.SendRawEmailAsync("not an address", "Konu", "<p>Gövde</p>"));
            Assert.Empty(Directory.GetFiles(mail.MailFolder, "*.eml"));
        }

        [Fact]
        public void FriendlyFileSizeOfMissingSmallAndLargeFiles()
        {
            // The invariant culture fixes the decimal point, so the expected text is 3.5 MB and
            // not 3,5 MB.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            string folder = Directory.CreateTempSubdirectory("sizes").FullName;
            string small = Path.Combine(folder, "small.bak");
            string large = Path.Combine(folder, "large.bak");
            File.WriteAllBytes(small, new byte[300]);
            // 3 MiB plus 512 KiB is 3,670,016 bytes; divided by 1024 twice that is exactly 3.5,
            // which shows that the units step by 1024.
            File.WriteAllBytes(large, new byte[3 * 1024 * 1024 + 512 * 1024]);

            Assert.Equal("0 B", EmailService.GetFriendlyFileSize(Path.Combine(folder, "missing.bak")));
            // Even 300 bytes keeps one decimal, while a missing file is expected to give 0 B
            // without one.
            Assert.Equal("300.0 B", EmailService.GetFriendlyFileSize(small));
            Assert.Equal("3.5 MB", EmailService.GetFriendlyFileSize(large));
        }
    }
}
