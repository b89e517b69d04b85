/*
 * Checks the round trip of the backup progress record through BackupStateManager. A record saved
 * after the application folder has been deleted must load back with identical JSON, and both a
 * cleared state and a truncated state file must load as null. Both tests work in the per-user
 * folder, which TestProfile redirects to a temporary folder.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using SOLDANO;
using Xunit;

namespace Backup.Tests
{
    public class BackupStateTests
    {
        private static readonly string appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zenvatro Backup");

        [Fact]
        public void StateIsSavedWithoutAppFolderLoadedBackAndCleared()
        {
            // Deleting the folder first makes the save also prove that it creates the folder on
            // its own.
            if (Directory.Exists(appFolder))
                Directory.Delete(appFolder, true);
            var state = new BackupState
            {
                JobId = "job-42",
                StartTime = new DateTime(2026, 12, 1, 3, 0, 0),
                TargetDatabases = { "Sales", "Stock", "Hr" },
                CurrentStep = "Zip",
                CompletedDatabases = { "Sales", "Stock" },
                CreatedZipFiles = { "Sales.zip", "Stock.zip" },
                CreatedZipFilePath = "Stock.zip",
                UploadedFiles = { "Sales.zip" }
            };

            BackupStateManager.SaveState(state);
            BackupState loaded = BackupStateManager.LoadState();

            // Comparing the serialised JSON checks every property at once without relying on an
            // Equals override in BackupState.
            Assert.Equal(JsonConvert.SerializeObject(state), JsonConvert.SerializeObject(loaded));
            BackupStateManager.ClearState();
            Assert.Null(BackupStateManager.LoadState());
        }

        [Fact]
        public void CorruptStateFileLoadsAsNull()
        {
            Directory.CreateDirectory(appFolder);
            // The JSON stops right after the StartTime key, so parsing fails; the test expects
            // null from LoadState rather than an exception.
            File.WriteAllText(Path.Combine(appFolder, "backup_state.json"), "{\"JobId\":\"job-42\",\"StartTime\":");

            Assert.Null(BackupStateManager.LoadState());
        }
    }
}
