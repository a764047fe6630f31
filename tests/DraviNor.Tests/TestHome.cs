using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The tests share process-wide singletons (Database.Instance, SiteConnection.Instance, the
// Android stand-in's activity stack), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DraviNor.Tests
{
    /// <summary>
    /// Gives the test run its own HOME with a Documents folder before any test runs, so
    /// Database.Instance keeps its file there and not in the user's or the current folder.
    /// </summary>
    internal static class TestHome
    {
        /// <summary>
        /// The temporary HOME of this run; it is removed when the process ends.
        /// </summary>
        public static string Home { get; private set; }

        /// <summary>
        /// Folder in which Database keeps its file.
        /// </summary>
        public static string Documents => Path.Combine(Home, "Documents");

        [ModuleInitializer]
        internal static void Init()
        {
            Home = Path.Combine(Path.GetTempPath(), "dravinor-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                try
                {
                    Directory.Delete(Home, true);
                }
                catch (IOException)
                {
                }
            };
        }
    }
}
