using System;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Gives the test run its own application data folder and Mono registry, so tests touch
    /// neither the user's. Call Use before anything reads either.
    /// </summary>
    static class TestHome
    {
        public static readonly string Folder;

        static TestHome()
        {
            Folder = Path.Combine(Path.GetTempPath(), "shell-extension-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, "data"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
            AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
            {
                if (Directory.Exists(Folder))
                {
                    Directory.Delete(Folder, true);
                }
            };
        }

        public static void Use()
        {
        }
    }
}
