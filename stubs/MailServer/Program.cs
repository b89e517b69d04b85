// Stand-in for the SMTP relay that EmailService sends through. It listens on localhost port 587,
// offers STARTTLS with a self-signed certificate for "localhost" (written as localhost.pem into the
// mail folder), requires a login after STARTTLS but accepts any user and password, and saves each
// message as an .eml file in the mail folder instead of delivering it.
using System;
using System.Buffers;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.ComponentModel;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace MailServer
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: MailServer <mail folder>");
                return 2;
            }

            string folder = Directory.CreateDirectory(args[0]).FullName;
            X509Certificate2 certificate = CreateCertificate();
            File.WriteAllText(Path.Combine(folder, "localhost.pem"), certificate.ExportCertificatePem());

            var options = new SmtpServerOptionsBuilder()
                .ServerName("localhost")
                .Endpoint(endpoint => endpoint
                    .Endpoint(new IPEndPoint(IPAddress.Loopback, 587))
                    .Certificate(certificate)
                    .AuthenticationRequired()
                    .AllowUnsecureAuthentication(false))
                .Build();

            var services = new ServiceProvider();
            services.Add(new DelegatingUserAuthenticator((user, password) =>
            {
                Console.WriteLine($"Login: {user}");
                return true;
            }));
            services.Add(new EmlFolderStore(folder));

            Task running = new SmtpServer.SmtpServer(options, services).StartAsync(CancellationToken.None);
            await WaitUntilListeningAsync();
            Console.WriteLine($"Listening on localhost:587, saving mail to {folder}");
            await running;
            return 0;
        }

        private static X509Certificate2 CreateCertificate()
        {
            using (RSA key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddDnsName("localhost");
                request.CertificateExtensions.Add(names.Build());
                return request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            }
        }

        private static async Task WaitUntilListeningAsync()
        {
            while (true)
            {
                try
                {
                    using (var probe = new TcpClient())
                    {
                        await probe.ConnectAsync(IPAddress.Loopback, 587);
                        return;
                    }
                }
                catch (SocketException)
                {
                    await Task.Delay(50);
                }
            }
        }
    }

    internal class EmlFolderStore : MessageStore
    {
        private readonly string folder;
        private int count;

        public EmlFolderStore(string folder)
        {
            this.folder = folder;
        }

        public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            string path = Path.Combine(folder, $"{DateTime.Now:yyyyMMdd-HHmmss}-{Interlocked.Increment(ref count):D3}.eml");
            using (FileStream file = File.Create(path))
            {
                foreach (ReadOnlyMemory<byte> segment in buffer)
                    await file.WriteAsync(segment, cancellationToken);
            }
            Console.WriteLine($"Saved {path}");
            return SmtpResponse.Ok;
        }
    }
}
