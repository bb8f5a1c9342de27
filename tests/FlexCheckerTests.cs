/*
 * Runs the FlexChecker executable under mono against an install folder made for the test. It then
 * checks that the Flex SDK files and msvcr71.dll end up under <install>flex. The theory runs
 * twice: once with Flex Home pointing at an SDK folder and once at a zip of that same folder, and
 * the install log must name the matching case. The registry values the program reads are set under
 * HKLM only for the run and then put back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Microsoft.Win32;
using Xunit;

namespace Coral.Tests
{
    /// <summary>FlexChecker puts the Flex SDK (a folder or a zip) and Java's msvcr71.dll into &lt;Install Path&gt;flex.</summary>
    public class FlexCheckerTests
    {
        private const string FlexKey = @"SOFTWARE\GarvaLio\Coral\Coral";
        /// <summary>
        /// The three values the test overwrites; their previous contents are saved and restored in
        /// this same order.
        /// </summary>
        private static readonly string[] Names = { "Install Path", "Flex Home", "Java Home" };

        public FlexCheckerTests()
        {
            TestEnvironment.Init();
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CopiesOrExtractsFlexSdkAndJavaRuntime(bool zipped)
        {
            string work = TestEnvironment.NewTempDir("flexchecker");
            // The trailing separator matters, because install + "7za.exe" and install +
            // "install.log" below are plain string concatenations.
            string install = Path.Combine(work, "Coral") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(install);
            File.Copy(TestEnvironment.InstallDir + "7za.exe", install + "7za.exe");
            string sdk = Path.Combine(work, "sdk");
            Directory.CreateDirectory(Path.Combine(sdk, "bin"));
            Directory.CreateDirectory(Path.Combine(sdk, "frameworks", "libs"));
            File.WriteAllText(Path.Combine(sdk, "bin", "mxmlc.bat"), "mxmlc");
            File.WriteAllText(Path.Combine(sdk, "frameworks", "libs", "framework.swc"), "swc");
            string java = Path.Combine(work, "java");
            Directory.CreateDirectory(Path.Combine(java, "bin"));
            File.WriteAllText(Path.Combine(java, "bin", "msvcr71.dll"), "dll");
            string flexHome = sdk;
            if (zipped)
            {
                // The extension is upper case, yet the log must still report the zip case.
                flexHome = Path.Combine(work, "flex_sdk.ZIP");
                ZipFile.CreateFromDirectory(sdk, flexHome);
            }

            RegistryKey key = Registry.LocalMachine.CreateSubKey(FlexKey);
            // GetValue gives null for a value that did not exist, and that null makes the finally
            // block delete the value instead of restoring it.
            object[] saved = Array.ConvertAll(Names, n => key.GetValue(n));
            try
            {
                key.SetValue("Install Path", install);
                key.SetValue("Flex Home", flexHome);
                key.SetValue("Java Home", java);
                // Flush writes the values out before the child process starts reading them.
                key.Flush();
                RunFlexChecker(work);
            }
            finally
            {
                for (int i = 0; i < Names.Length; i++)
                {
                    // Passing false to DeleteValue avoids an exception when the value is already
                    // absent.
                    if (saved[i] == null) key.DeleteValue(Names[i], false);
                    else key.SetValue(Names[i], saved[i]);
                }
                key.Close();
            }

            Assert.Equal("mxmlc", File.ReadAllText(Path.Combine(install, "flex", "bin", "mxmlc.bat")));
            Assert.Equal("swc", File.ReadAllText(Path.Combine(install, "flex", "frameworks", "libs", "framework.swc")));
            Assert.Equal("dll", File.ReadAllText(Path.Combine(install, "flex", "bin", "msvcr71.dll")));
            string log = File.ReadAllText(install + "install.log");
            Assert.Contains(zipped ? "Flex Home is a zip file." : "Flex Home is a path.", log);
            Assert.DoesNotContain("Error while extracting/copying Flex", log);
        }

        private static void RunFlexChecker(string work)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + TestEnvironment.InstallDir + "FlexChecker.exe\"");
            start.UseShellExecute = false;
            // MONO_IOMAP=all makes mono tolerate case differences and backslash separators in
            // paths, as a Windows program expects.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // FlexChecker deletes the per-user Coral folder when it holds a licence file: give it a folder of its own.
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(work, "config");
            using (Process p = Process.Start(start))
            {
                // The 60-second bound turns a hang into a test failure instead of a blocked run,
                // and a non-zero exit code fails as well.
                Assert.True(p.WaitForExit(60000), "FlexChecker did not finish");
                Assert.Equal(0, p.ExitCode);
            }
        }
    }
}
