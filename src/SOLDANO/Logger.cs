using System;
using System.IO;

namespace SOLDANO
{
    /// <summary>
    /// Daily log files in the Logs folder of the per-user application folder that
    /// BackupStateManager also uses. A failure to write is swallowed, never thrown.
    /// </summary>
    public static class Logger
    {
        private static readonly string logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zenvatro Backup", "Logs");
        private static readonly object _lock = new object();

        public static void WriteLog(string message)
        {
            Write("INFO", message);
        }

        public static void WriteWarningLog(string message)
        {
            Write("WARNING", message);
        }

        public static void WriteErrorLog(string message)
        {
            Write("ERROR", message);
        }

        private static void Write(string level, string message)
        {
            try
            {
                lock (_lock)
                {
                    // Her gün için ayrı log dosyası
                    Directory.CreateDirectory(logFolder);
                    string logFile = Path.Combine(logFolder, $"log_{DateTime.Now:yyyy-MM-dd}.txt");
                    File.AppendAllText(logFile, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [{level}] {message}{Environment.NewLine}");
                }
            }
            catch
            {
                // Loglama hatası uygulamayı durdurmamalı
            }
        }
    }
}
