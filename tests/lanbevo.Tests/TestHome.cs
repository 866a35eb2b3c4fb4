using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace lanbevo.Tests
{
    /// <summary>
    /// Points the user's documents folder at a fresh temporary folder before any test touches the
    /// program's folders.
    /// </summary>
    internal static class TestHome
    {
        public static string Root;

        [ModuleInitializer]
        internal static void Init()
        {
            Root = Path.Combine(Path.GetTempPath(), "lanbevo-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Root, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Root);
        }
    }
}
