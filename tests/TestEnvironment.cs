using System;
using System.IO;
using Microsoft.Win32;

namespace Coral.Tests
{
    /// <summary>
    /// Points the registry values an installer writes at this build's install folder, and the per-user
    /// folder (%APPDATA%) at a fresh temporary folder, as the setup script does for a user.
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly string RepoRoot = FindRepoRoot();
        public static readonly string InstallDir = Path.Combine(RepoRoot, "build", "Coral") + Path.DirectorySeparatorChar;

        static TestEnvironment()
        {
            // Mono keeps HKLM in one folder for the whole machine; the tests keep theirs beside the build.
            if (Type.GetType("Mono.Runtime") != null)
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(RepoRoot, "build", "registry"));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Example Vendor\Coral\Coral"))
                key.SetValue("Install Path", InstallDir);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Example Vendor\Coral\Coral"))
                key.SetValue("Current Language", "en");
            Environment.SetEnvironmentVariable("APPDATA", NewTempDir("appdata"));
            // Mono reads Environment.SpecialFolder.ApplicationData from XDG_CONFIG_HOME: the same folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Environment.GetEnvironmentVariable("APPDATA"));
            // Mono's file dialogs open on the desktop they last used: one that exists
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", NewTempDir("desktop"));
            // Windows finds a program started by its bare name (Publisher's 7za) beside the program that starts it;
            // Mono looks in the current folder first: the install folder, as the README's start commands run.
            Environment.CurrentDirectory = InstallDir;
            // Constants.LICENSE_URL: the licence-server stand-in on this machine (stubs/LicenseServer).
            Environment.SetEnvironmentVariable("CORAL_LICENSE_URL", "http://127.0.0.1:5791/coral2/");
        }

        /// <summary>Makes sure the static setup ran.</summary>
        public static void Init() { }

        public static string NewTempDir(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "coral-tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string FindRepoRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (dir != null && !File.Exists(Path.Combine(dir, "Coral.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }
    }
}
