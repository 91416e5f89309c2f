using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

namespace Velviza.Frs.Database.Tests
{
    /// <summary>
    /// Points the user's application-data folder at a temporary one before any test runs, and gives
    /// each test a folder of its own. Tests of the process-wide singletons share one collection.
    /// </summary>
    public static class TestEnvironment
    {
        public const string Singletons = "Singletons";

        /// <summary>
        /// A fresh name per run, so parallel runs or leftovers from earlier ones never share files.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "frs-tests-" + Guid.NewGuid().ToString("N"));

        public static readonly string LogFolder = Path.Combine(Root, "logs");

        [ModuleInitializer]
        internal static void Initialize()
        {
            string config = Path.Combine(Root, "config");
            Directory.CreateDirectory(config);
            // On Unix, .NET takes the application-data folder from XDG_CONFIG_HOME, so settings
            // land under Root. The module initializer sets it before any test runs.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            FrsDatabase.Instance.LogPath = LogFolder;
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    [CollectionDefinition(TestEnvironment.Singletons, DisableParallelization = true)]
    public class SingletonsCollection
    {
    }
}
