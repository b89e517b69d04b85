/*
 * Builds HTML notice mails about backup runs and sends them over SMTP on port 587 with SSL, from
 * one fixed sender account, to a host read from the application settings. The success, failure and
 * missed-backup notices all pass through SendEmailAsync, which sends only when notifications are
 * enabled and a recipient is set, then hands off to SendRawEmailAsync. The test mail calls
 * SendRawEmailAsync directly with an address from the caller, so it goes out even while
 * notifications are switched off. Send failures are logged and turned into false, never thrown.
 * GetFriendlyFileSize turns a file's length into short text such as 1.5 KB.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;

namespace SOLDANO
{
    public static class EmailService
    {
        private const int SmtpPort = 587;
        private const string SenderEmail = "backup@backup-notify.example";
        private const string SenderPassword = "<SMTP_PASSWORD>";
        private const bool EnableSsl = true;

        /// <summary>
        /// Returns false before any network work when the enable flag is off or the recipient
        /// setting is null, empty or only whitespace; otherwise it returns whatever
        /// SendRawEmailAsync reports.
        /// </summary>
        public static async Task<bool> SendEmailAsync(string subject, string bodyHtml)
        {
            // E-posta bildirimleri aktif mi kontrol et
            if (!Properties.Settings.Default.EmailNotificationEnabled)
            {
                Logger.WriteWarningLog("E-posta bildirimleri devre dışı bırakılmış. Gönderim atlandı.");
                return false;
            }

            string recipient = Properties.Settings.Default.EmailNotificationRecipient;
            if (string.IsNullOrWhiteSpace(recipient))
            {
                Logger.WriteWarningLog("Alıcı e-posta adresi boş. Gönderim yapılamadı.");
                return false;
            }

            return await SendRawEmailAsync(recipient, subject, bodyHtml);
        }

        /// <summary>
        /// True only after SendMailAsync completes. A malformed toEmail makes To.Add throw, and the
        /// catch turns that into false like any other send error.
        /// </summary>
        public static async Task<bool> SendRawEmailAsync(string toEmail, string subject, string bodyHtml)
        {
            try
            {
                // Both the message and the SMTP client are disposed when the send ends, whether it
                // succeeds or throws.
                using (MailMessage mail = new MailMessage())
                {
                    mail.From = new MailAddress(SenderEmail, "Zenvatro Backup");
                    mail.To.Add(toEmail);
                    mail.Subject = subject;
                    mail.Body = bodyHtml;
                    mail.IsBodyHtml = true;
                    // UTF-8 on body and subject keeps the Turkish letters in the templates and
                    // subjects intact.
                    mail.BodyEncoding = Encoding.UTF8;
                    mail.SubjectEncoding = Encoding.UTF8;

                    // The host is read on each call, so a changed setting takes effect on the next
                    // mail without a restart.
                    using (SmtpClient smtp = new SmtpClient(Properties.Settings.Default.SmtpHost, SmtpPort))
                    {
                        // The login name is the sender address itself.
                        smtp.Credentials = new NetworkCredential(SenderEmail, SenderPassword);
                        smtp.EnableSsl = EnableSsl;
                        smtp.Timeout = 20000; // 20 saniye timeout
                        
                        await smtp.SendMailAsync(mail);
                        Logger.WriteLog($"E-posta başarıyla gönderildi: {subject}");
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The outer message may not say why the send failed, so the inner exception's
                // message, one level deep, is logged on its own line.
                Logger.WriteErrorLog($"E-posta gönderim hatası ({subject}): {ex.Message}");
                if (ex.InnerException != null)
                {
                    Logger.WriteErrorLog($"E-posta gönderim iç hatası: {ex.InnerException.Message}");
                }
                return false;
            }
        }

        /// <summary>
        /// The three string arguments go into the markup as given, with no escaping, so callers
        /// pass ready HTML fragments; plain text holding &lt; or &amp; would be read as markup. The
        /// bool from the send is dropped, so a caller can't tell whether the mail left.
        /// </summary>
        public static async Task SendSuccessEmailAsync(string dbListHtml, string fileListHtml, DateTime startTime, DateTime endTime, string uploadStatus)
        {
            // The hours are the total hours, days included: a run of 1 day 2 h 5 min displays as
            // 26:05:00.
            TimeSpan elapsed = endTime - startTime;
            // Minutes and seconds come from the TimeSpan's own fields, so a run of 90 seconds
            // shows as 00:01:30.
            string duration = $@"{(int)elapsed.TotalHours:00}:{elapsed:mm\:ss}";
            // The subject carries the moment of sending, taken from DateTime.Now, not startTime or
            // endTime.
            string subject = $"[Zenvatro Backup] Başarılı Yedekleme Bildirimi - {DateTime.Now:dd.MM.yyyy HH:mm}";
            
            // CSS braces are doubled because this is an interpolated string, and attributes use
            // single quotes since a lone double quote would end the verbatim literal. The server
            // row shows the SqlInstance setting as it stands at send time.
            string body = $@"
<!DOCTYPE html>
<html>
<head>
    <meta charset='utf-8' />
    <style>
        body {{ font-family: 'Segoe UI', Tahoma, Geneva, Verdana, sans-serif; background-color: #f4f6f9; color: #333333; margin: 0; padding: 20px; }}
        .container {{ max-width: 600px; background: #ffffff; margin: 0 auto; border-radius: 8px; box-shadow: 0 4px 10px rgba(0,0,0,0.05); overflow: hidden; border-top: 6px solid #2ecc71; }}
        .header {{ background-color: #2ecc71; color: #ffffff; padding: 25px; text-align: center; }}
        .header h1 {{ margin: 0; font-size: 24px; font-weight: 600; }}
        .content {{ padding: 30px; line-height: 1.6; }}
        .success-badge {{ display: inline-block; background-color: #e8f8f0; color: #2ecc71; padding: 6px 12px; border-radius: 50px; font-weight: bold; font-size: 14px; margin-bottom: 20px; }}
        .details-table {{ width: 100%; border-collapse: collapse; margin-top: 15px; margin-bottom: 25px; }}
        .details-table td {{ padding: 10px; border-bottom: 1px solid #eeeeee; font-size: 14px; }}
        .details-table td.label {{ font-weight: bold; color: #666666; width: 40%; }}
        .section-title {{ font-size: 16px; font-weight: bold; color: #2c3e50; border-left: 4px solid #2ecc71; padding-left: 10px; margin-top: 25px; margin-bottom: 10px; }}
        .list-container {{ background-color: #f8f9fa; border-radius: 6px; padding: 15px; font-family: monospace; font-size: 13px; max-height: 180px; overflow-y: auto; border: 1px solid #e9ecef; }}
        .footer {{ background-color: #f8f9fa; padding: 15px; text-align: center; font-size: 12px; color: #999999; border-top: 1px solid #eeeeee; }}
    </style>
</head>
<body>
    <div class='container'>
        <div class='header'>
            <h1>ZENVATRO BACKUP</h1>
        </div>
        <div class='content'>
            <div class='success-badge'>✓ Yedekleme Başarıyla Tamamlandı</div>
            <p>Merhaba,</p>
            <p>Planlanmış yedekleme işleminiz başarıyla tamamlanmış ve belirtilen hedeflere güvenle kaydedilmiştir.</p>
            
            <div class='section-title'>Yedekleme Özeti</div>
            <table class='details-table'>
                <tr>
                    <td class='label'>Sunucu Adı:</td>
                    <td>{Properties.Settings.Default.SqlInstance}</td>
                </tr>
                <tr>
                    <td class='label'>Başlangıç Zamanı:</td>
                    <td>{startTime:dd.MM.yyyy HH:mm:ss}</td>
                </tr>
                <tr>
                    <td class='label'>Bitiş Zamanı:</td>
                    <td>{endTime:dd.MM.yyyy HH:mm:ss}</td>
                </tr>
                <tr>
                    <td class='label'>Toplam Süre:</td>
                    <td>{duration}</td>
                </tr>
                <tr>
                    <td class='label'>Bulut Yükleme Durumu:</td>
                    <td><strong>{uploadStatus}</strong></td>
                </tr>
            </table>

            <div class='section-title'>Yedeklenen Veritabanları</div>
            <div class='list-container'>
                {dbListHtml}
            </div>

            <div class='section-title'>Oluşturulan Dosyalar</div>
            <div class='list-container'>
                {fileListHtml}
            </div>
        </div>
        <div class='footer'>
            Bu e-posta Zenvatro Backup sistemi tarafından otomatik olarak oluşturulmuştur.<br/>
            &copy; {DateTime.Now.Year} Zenvatro Yazılım - Tüm Hakları Saklıdır.
        </div>
    </div>
</body>
</html>";

            await SendEmailAsync(subject, body);
        }

        /// <summary>
        /// Each error section is left out when its HTML is null or empty; if both are, the mail
        /// still goes out with only the greeting and the time table. Unlike the success mail there
        /// is no duration row, only start and end times.
        /// </summary>
        public static async Task SendFailureEmailAsync(string dbErrorsHtml, string uploadErrorsHtml, DateTime startTime, DateTime endTime)
        {
            string subject = $"[Zenvatro Backup] DIKKAT: Yedekleme Hatası Oluştu! - {DateTime.Now:dd.MM.yyyy HH:mm}";

            // The optional sections are nested interpolated verbatim strings inside a conditional,
            // so any braces inside them would also need doubling.
            string body = $@"
<!DOCTYPE html>
<html>
<head>
    <meta charset='utf-8' />
    <style>
        body {{ font-family: 'Segoe UI', Tahoma, Geneva, Verdana, sans-serif; background-color: #f4f6f9; color: #333333; margin: 0; padding: 20px; }}
        .container {{ max-width: 600px; background: #ffffff; margin: 0 auto; border-radius: 8px; box-shadow: 0 4px 10px rgba(0,0,0,0.05); overflow: hidden; border-top: 6px solid #e74c3c; }}
        .header {{ background-color: #e74c3c; color: #ffffff; padding: 25px; text-align: center; }}
        .header h1 {{ margin: 0; font-size: 24px; font-weight: 600; }}
        .content {{ padding: 30px; line-height: 1.6; }}
        .danger-badge {{ display: inline-block; background-color: #fadbd8; color: #e74c3c; padding: 6px 12px; border-radius: 50px; font-weight: bold; font-size: 14px; margin-bottom: 20px; }}
        .details-table {{ width: 100%; border-collapse: collapse; margin-top: 15px; margin-bottom: 25px; }}
        .details-table td {{ padding: 10px; border-bottom: 1px solid #eeeeee; font-size: 14px; }}
        .details-table td.label {{ font-weight: bold; color: #666666; width: 40%; }}
        .section-title {{ font-size: 16px; font-weight: bold; color: #2c3e50; border-left: 4px solid #e74c3c; padding-left: 10px; margin-top: 25px; margin-bottom: 10px; }}
        .error-container {{ background-color: #fdf2f2; border-radius: 6px; padding: 15px; font-family: monospace; font-size: 13px; color: #c0392b; border: 1px solid #f5c6cb; max-height: 180px; overflow-y: auto; }}
        .footer {{ background-color: #f8f9fa; padding: 15px; text-align: center; font-size: 12px; color: #999999; border-top: 1px solid #eeeeee; }}
    </style>
</head>
<body>
    <div class='container'>
        <div class='header'>
            <h1>ZENVATRO BACKUP</h1>
        </div>
        <div class='content'>
            <div class='danger-badge'>⚠️ Yedekleme Hatası</div>
            <p>Merhaba,</p>
            <p>Yedekleme işlemi sırasında bazı hatalarla karşılaşılmıştır. Lütfen veritabanlarınızın ve bulut ayarlarınızın durumunu kontrol ediniz.</p>
            
            <table class='details-table'>
                <tr>
                    <td class='label'>Sunucu Adı:</td>
                    <td>{Properties.Settings.Default.SqlInstance}</td>
                </tr>
                <tr>
                    <td class='label'>Zaman:</td>
                    <td>{startTime:dd.MM.yyyy HH:mm:ss} - {endTime:dd.MM.yyyy HH:mm:ss}</td>
                </tr>
            </table>

            {(string.IsNullOrEmpty(dbErrorsHtml) ? "" : $@"
            <div class='section-title'>SQL / Veritabanı Hataları</div>
            <div class='error-container'>
                {dbErrorsHtml}
            </div>")}

            {(string.IsNullOrEmpty(uploadErrorsHtml) ? "" : $@"
            <div class='section-title'>Buluta Yükleme Hataları</div>
            <div class='error-container'>
                {uploadErrorsHtml}
            </div>")}
        </div>
        <div class='footer'>
            Bu e-posta Zenvatro Backup sistemi tarafından otomatik olarak oluşturulmuştur.<br/>
            &copy; {DateTime.Now.Year} Zenvatro Yazılım - Tüm Hakları Saklıdır.
        </div>
    </div>
</body>
</html>";

            await SendEmailAsync(subject, body);
        }

        /// <summary>
        /// The subject shows the scheduled time passed in, while the footer year still comes from
        /// the clock at sending.
        /// </summary>
        public static async Task SendMissedBackupEmailAsync(DateTime scheduledTime)
        {
            string subject = $"[Zenvatro Backup] UYARI: Planlanmış Yedekleme Kaçırıldı! - {scheduledTime:dd.MM.yyyy HH:mm}";

            string body = $@"
<!DOCTYPE html>
<html>
<head>
    <meta charset='utf-8' />
    <style>
        body {{ font-family: 'Segoe UI', Tahoma, Geneva, Verdana, sans-serif; background-color: #f4f6f9; color: #333333; margin: 0; padding: 20px; }}
        .container {{ max-width: 600px; background: #ffffff; margin: 0 auto; border-radius: 8px; box-shadow: 0 4px 10px rgba(0,0,0,0.05); overflow: hidden; border-top: 6px solid #f39c12; }}
        .header {{ background-color: #f39c12; color: #ffffff; padding: 25px; text-align: center; }}
        .header h1 {{ margin: 0; font-size: 24px; font-weight: 600; }}
        .content {{ padding: 30px; line-height: 1.6; }}
        .warning-badge {{ display: inline-block; background-color: #fef5e7; color: #f39c12; padding: 6px 12px; border-radius: 50px; font-weight: bold; font-size: 14px; margin-bottom: 20px; }}
        .details-table {{ width: 100%; border-collapse: collapse; margin-top: 15px; margin-bottom: 25px; }}
        .details-table td {{ padding: 10px; border-bottom: 1px solid #eeeeee; font-size: 14px; }}
        .details-table td.label {{ font-weight: bold; color: #666666; width: 40%; }}
        .footer {{ background-color: #f8f9fa; padding: 15px; text-align: center; font-size: 12px; color: #999999; border-top: 1px solid #eeeeee; }}
    </style>
</head>
<body>
    <div class='container'>
        <div class='header'>
            <h1>ZENVATRO BACKUP</h1>
        </div>
        <div class='content'>
            <div class='warning-badge'>⏳ Kaçırılmış Yedekleme Bildirimi</div>
            <p>Merhaba,</p>
            <p>Aşağıda belirtilen tarihte planlanmış olan otomatik yedekleme işlemi gerçekleştirilememiştir.</p>
            <p><strong>Nedeni:</strong> Yedekleme saatinde bilgisayarınızın kapalı olması veya Zenvatro Backup uygulamasının çalışmıyor olmasıdır.</p>
            
            <table class='details-table'>
                <tr>
                    <td class='label'>Planlanan Tarih/Saat:</td>
                    <td><strong>{scheduledTime:dd.MM.yyyy HH:mm}</strong></td>
                </tr>
                <tr>
                    <td class='label'>SQL Sunucusu:</td>
                    <td>{Properties.Settings.Default.SqlInstance}</td>
                </tr>
            </table>
            
            <p>Yedekleme durumunu kontrol etmek ve manuel olarak başlatmak için uygulamayı kontrol edebilirsiniz.</p>
        </div>
        <div class='footer'>
            Bu e-posta Zenvatro Backup sistemi tarafından otomatik olarak oluşturulmuştur.<br/>
            &copy; {DateTime.Now.Year} Zenvatro Yazılım - Tüm Hakları Saklıdır.
        </div>
    </div>
</body>
</html>";

            await SendEmailAsync(subject, body);
        }

        /// <summary>
        /// Skips the enable flag and the recipient setting, so any address can be tried whatever
        /// the settings say; the bool result lets the caller report success or failure.
        /// </summary>
        public static async Task<bool> SendTestEmailAsync(string testRecipient)
        {
            string subject = "[Zenvatro Backup] SMTP Test E-Postası";
            string body = $@"
<!DOCTYPE html>
<html>
<head>
    <meta charset='utf-8' />
    <style>
        body {{ font-family: 'Segoe UI', Tahoma, Geneva, Verdana, sans-serif; background-color: #f4f6f9; color: #333333; margin: 0; padding: 20px; }}
        .container {{ max-width: 600px; background: #ffffff; margin: 0 auto; border-radius: 8px; box-shadow: 0 4px 10px rgba(0,0,0,0.05); overflow: hidden; border-top: 6px solid #3498db; }}
        .header {{ background-color: #3498db; color: #ffffff; padding: 25px; text-align: center; }}
        .header h1 {{ margin: 0; font-size: 24px; font-weight: 600; }}
        .content {{ padding: 30px; line-height: 1.6; }}
        .info-badge {{ display: inline-block; background-color: #eaf2f8; color: #3498db; padding: 6px 12px; border-radius: 50px; font-weight: bold; font-size: 14px; margin-bottom: 20px; }}
        .footer {{ background-color: #f8f9fa; padding: 15px; text-align: center; font-size: 12px; color: #999999; border-top: 1px solid #eeeeee; }}
    </style>
</head>
<body>
    <div class='container'>
        <div class='header'>
            <h1>ZENVATRO BACKUP</h1>
        </div>
        <div class='content'>
            <div class='info-badge'>ℹ SMTP Test Gönderimi</div>
            <p>Merhaba,</p>
            <p>Bu e-posta, Zenvatro Backup uygulamasında e-posta bildirim sisteminin düzgün çalıştığını doğrulamak amacıyla gönderilmiştir.</p>
            <p>Eğer bu e-postayı aldıysanız, SMTP ve alıcı e-posta yapılandırmanız başarıyla doğrulanmış demektir.</p>
        </div>
        <div class='footer'>
            Bu e-posta Zenvatro Backup sistemi tarafından otomatik olarak oluşturulmuştur.<br/>
            &copy; {DateTime.Now.Year} Zenvatro Yazılım - Tüm Hakları Saklıdır.
        </div>
    </div>
</body>
</html>";

            return await SendRawEmailAsync(testRecipient, subject, body);
        }

        /// <summary>
        /// Divides by 1024 while the rounded quotient is at least 1, moving one suffix up each
        /// time. Math.Round on decimal rounds a half to the nearest even number, so 512 bytes gives
        /// 0.5, rounds to 0 and stays 512.0 B, while 513 bytes rounds to 1 and becomes 0.5 KB. For
        /// 1500 bytes, 1.46 rounds to 1, giving one division; then 0.0014 rounds to 0, so the
        /// result is 1.5 KB.
        /// </summary>
        public static string GetFriendlyFileSize(string filePath)
        {
            try
            {
                // A missing file reports 0 B, the same text as an empty file, not the fallback
                // text.
                if (!File.Exists(filePath)) return "0 B";
                long bytes = new FileInfo(filePath).Length;
                // There are five suffixes; a size that would need a sixth step makes suffix[i]
                // throw, and the catch returns the fallback text.
                string[] suffix = { "B", "KB", "MB", "GB", "TB" };
                int i = 0;
                decimal dValue = bytes;
                while (Math.Round(dValue / 1024) >= 1)
                {
                    dValue /= 1024;
                    i++;
                }
                // n1 keeps one decimal and uses the current culture's separators, so the output
                // may read 1,5 KB on a Turkish system.
                return string.Format("{0:n1} {1}", dValue, suffix[i]);
            }
            catch
            {
                // Any error while reading the length, such as denied access, yields this fixed
                // text instead of a size.
                return "Bilinmiyor";
            }
        }
    }
}
