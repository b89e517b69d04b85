/*
 * Keeps the progress of one backup run in a BackupState object and stores it as indented JSON in
 * one file under the user's application data folder. BackupStateManager's three methods share one
 * lock, so inside one process a save, load and delete never overlap. None of them throws; errors
 * only go to the log, so a null from LoadState can mean either no saved run or an unreadable file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace SOLDANO
{
    /// <summary>
    /// Every list property starts as an empty list on a new instance, so code building a fresh
    /// state can call Add without null checks.
    /// </summary>
    public class BackupState
    {
        public string JobId { get; set; }
        public DateTime StartTime { get; set; }
        public List<string> TargetDatabases { get; set; } = new List<string>();
        
        // Hangi aşamada kaldığını tutar
        public string CurrentStep { get; set; }
        
        // Tamamlanan veritabanları veya transferler
        public List<string> CompletedDatabases { get; set; } = new List<string>();
        
        // Tamamlanan ZIP işlemleri ve yolları (BAK dosyası silinmişse yolu hafızada tutmak için)
        public List<string> CreatedZipFiles { get; set; } = new List<string>();
        public string CreatedZipFilePath { get; set; }
        
        // MinIO'ya yüklenen objeler
        public List<string> UploadedFiles { get; set; } = new List<string>();
        
        public bool IsFinished { get; set; }
    }

    public static class BackupStateManager
    {
        /// <summary>
        /// Per-user AppData location. SaveState creates the folder when it is missing.
        /// </summary>
        private static string stateFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zenvatro Backup", "backup_state.json");
        /// <summary>
        /// Shared by SaveState, LoadState and ClearState; it orders calls inside this process only
        /// and does not hold back another process using the same file.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Writes the whole state over any earlier file, and CreateDirectory does nothing when the
        /// folder already exists. A null state is written as the JSON text null, which LoadState
        /// later turns back into null.
        /// </summary>
        public static void SaveState(BackupState state)
        {
            try
            {
                lock (_lock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(stateFilePath));
                    string json = JsonConvert.SerializeObject(state, Formatting.Indented);
                    File.WriteAllText(stateFilePath, json);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteErrorLog("State save error: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns null for no file, a read or parse error, or a file holding JSON null, so every
        /// caller has to check for it.
        /// </summary>
        public static BackupState LoadState()
        {
            try
            {
                lock (_lock)
                {
                    if (File.Exists(stateFilePath))
                    {
                        string json = File.ReadAllText(stateFilePath);
                        return JsonConvert.DeserializeObject<BackupState>(json);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteErrorLog("State load error: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// A missing file is not an error here: nothing is deleted and nothing is logged.
        /// </summary>
        public static void ClearState()
        {
            try
            {
                lock (_lock)
                {
                    if (File.Exists(stateFilePath))
                    {
                        File.Delete(stateFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteErrorLog("State clear error: " + ex.Message);
            }
        }
    }
}
