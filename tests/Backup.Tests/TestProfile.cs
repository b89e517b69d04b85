using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The tests share the per-user folder and the settings, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backup.Tests
{
    internal static class TestProfile
    {
        // ApplicationData follows XDG_CONFIG_HOME on Linux: the state file and the logs go to a
        // temporary folder instead of the user's profile. This runs before SOLDANO reads its paths.
        [ModuleInitializer]
        internal static void UseTemporaryProfile()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("profile").FullName);
        }
    }
}
