using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// Settings, SimpleIoc and the reader registry are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuabeVik.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// Gives the run its own settings file before anything reads the settings.
        /// </summary>
        [ModuleInitializer]
        internal static void UseOwnSettingsFile()
        {
            Environment.SetEnvironmentVariable("QUABEVIK_SETTINGS", Path.Combine(Path.GetTempPath(), $"quabevik-tests-{Guid.NewGuid():N}.txt"));
        }
    }
}
