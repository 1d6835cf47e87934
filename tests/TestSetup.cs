using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brarinex.Tests
{
    static class TestSetup
    {
        /// <summary>
        /// The app keeps its SQLite file and preferences in BRARINEX_DATA_DIR; every test run gets a
        /// fresh temporary folder before any app code reads it.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            var dir = Path.Combine(Path.GetTempPath(), "brarinex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("BRARINEX_DATA_DIR", dir);
        }
    }
}
