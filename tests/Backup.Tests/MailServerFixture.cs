using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using SOLDANO.Properties;

namespace Backup.Tests
{
    /// <summary>
    /// Starts the mail stand-in (stubs/MailServer) on a temporary folder, trusts its certificate and
    /// points SmtpHost at it.
    /// </summary>
    public sealed class MailServerFixture : IDisposable
    {
        private readonly Process server;

        public string MailFolder { get; } = Directory.CreateTempSubdirectory("mail").FullName;

        public MailServerFixture()
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "MailServer.dll"));
            start.ArgumentList.Add(MailFolder);
            server = Process.Start(start);
            // The first line comes once the server accepts connections.
            server.StandardOutput.ReadLine();

            setenv("SSL_CERT_FILE", Path.Combine(MailFolder, "localhost.pem"), 1);
            Settings.Default.SmtpHost = "localhost";
        }

        // .NET on Linux reads SSL_CERT_FILE from the process environment when it first loads the
        // trusted certificates, and Environment.SetEnvironmentVariable does not reach that.
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        public void Dispose()
        {
            server.Kill();
        }
    }
}
