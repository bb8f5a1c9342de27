/*
 * Looks up a product registry key under HKCU or HKLM, may remove the per-user application-data
 * folder depending on a licence file's creation time, and then fills a "flex" folder under the
 * registered install path. The "Flex Home" value decides the route: a value ending in .zip is
 * extracted by starting the archiver executable that sits in the install path, and any other value
 * is treated as a folder and copied by copyFiles. If "Java Home" names a folder whose bin holds
 * msvcr71.dll, that DLL is then copied into flex\bin. Progress and errors go to install.log
 * through the shared static writer sw, which the helper methods also write to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Forms;

namespace FlexChecker
{
    static class Program
    {
        /// <summary>
        /// Log writer shared by all the methods here. It is null until Main opens install.log, so
        /// getRegistryKey checks it before writing, while copyFiles and createRegistryKey write to
        /// it directly and need it open.
        /// </summary>
        static StreamWriter sw;

        /// <summary>
        /// Main returns quietly when the registry key or its "Flex Home" value is missing. Failures
        /// while extracting or copying are only logged. Any exception outside that inner block
        /// reaches the outer catch: registry access, the folder clean-up, opening the log or
        /// closing it.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                // sw is still null at this point, so a failed lookup here writes nothing to the
                // log.
                RegistryKey rk = getRegistryKey("SOFTWARE\\GarvaLio\\Coral\\Coral");

                if (rk == null)
                    return;

                object objInstallPath = rk.GetValue("Install Path");
                // The licence file is looked for under the roaming application-data folder, not
                // under the install path read above.
                string strInstallDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Coral";

                // check for .lic file expiration
                if (File.Exists(strInstallDir + "\\coralpe.lic"))
                {
                    FileInfo licFile = new FileInfo(strInstallDir + "\\coralpe.lic");
                    DateTime licCreation = licFile.CreationTime;
                    // CompareTo is negative when the creation time is earlier than the current
                    // time. That case deletes the whole folder recursively, not only the licence
                    // file.
                    int expired = licCreation.CompareTo(DateTime.Now);
                    if (expired < 0)
                        Directory.Delete(strInstallDir, true);
                }
                // The log opens only after the clean-up, so nothing earlier can be logged. The
                // inner finally closes it on every path, including the early return when "Flex
                // Home" is missing.
                sw = new StreamWriter(objInstallPath + "\\install.log");
                
                try
                {
                    object objFlexHome = rk.GetValue("Flex Home");

                    if (objFlexHome == null)
                        return;

                    string strFlexHome = objFlexHome.ToString();
                    sw.WriteLine("Flex Home registry value: " + strFlexHome);

                    // ToUpper makes the extension test ignore case, so "Flex.Zip" also takes the
                    // extraction route.
                    if (strFlexHome.ToUpper().EndsWith(".ZIP"))
                    {
                        sw.WriteLine("Flex Home is a zip file.");

                        string strExe = "\\7za.exe";
                        string exeLocation = objInstallPath.ToString() + strExe;

                        sw.WriteLine("Starting 7za.exe...");
                        sw.WriteLine("Extracting " + strFlexHome + " into " + objInstallPath + "flex");

                        //Create the extraction process
                        Process extractFlex = new Process();
                        extractFlex.StartInfo.WorkingDirectory = objInstallPath.ToString();
                        // x extracts with folder structure, -y answers every prompt with yes, and
                        // -oflex names an output folder that is relative to the WorkingDirectory
                        // set above, giving <install path>\flex. Quotes are stripped from the
                        // archive path so it can be wrapped in exactly one pair.
                        extractFlex.StartInfo.Arguments = "x -y -oflex \"" + strFlexHome.Replace("\"", "") + "\"";
                        extractFlex.StartInfo.FileName = exeLocation;
                        extractFlex.EnableRaisingEvents = false;
                        extractFlex.StartInfo.CreateNoWindow = true;
                        extractFlex.StartInfo.RedirectStandardError = true;
                        extractFlex.StartInfo.RedirectStandardOutput = true;
                        // Redirecting standard output and error requires UseShellExecute to be
                        // false. CreateNoWindow keeps a console window from appearing.
                        extractFlex.StartInfo.UseShellExecute = false;
                        extractFlex.Start();
                        StreamReader outFlex = extractFlex.StandardOutput;
                        // Standard error is drained asynchronously while standard output is read
                        // synchronously, so a full error pipe cannot stall the child while output
                        // is being read.
                        System.Threading.Tasks.Task<string> outFlexErr = extractFlex.StandardError.ReadToEndAsync();
                        sw.WriteLine("7za Output:\n" + outFlex.ReadToEnd());
                        // Result blocks until the child closes its standard error, so both streams
                        // are complete before the next log line.
                        sw.WriteLine("7za Error:\n" + outFlexErr.Result);
                        sw.WriteLine("Extract successful.");
                    }
                    else
                    {
                        sw.WriteLine("Flex Home is a path.");
                        // CreateDirectory does nothing if the folder exists. The folder must exist
                        // before copyFiles runs, because copyFiles creates only subfolders.
                        Directory.CreateDirectory(objInstallPath + "flex");
                        copyFiles(strFlexHome, objInstallPath + "flex");
                    }

                    object objJavaHome = rk.GetValue("Java Home");

                    if (objJavaHome != null)
                    {
                        string strJavaHome = objJavaHome.ToString();
                        sw.WriteLine("Java Home is at " + strJavaHome);

                        // The copy uses overwrite true, so a DLL already in flex\bin is replaced.
                        if (File.Exists(strJavaHome + "\\bin\\msvcr71.dll"))
                        {
                            sw.WriteLine("msvcr71.dll exists (must be java 1.6). Copying to flex bin...");
                            File.Copy(strJavaHome + "\\bin\\msvcr71.dll", objInstallPath + "\\flex\\bin\\msvcr71.dll", true);
                            sw.WriteLine("Copied msvcr71.dll into " + objInstallPath + "\\flex\\bin\\msvcr71.dll");
                        }
                    }
                }
                catch (Exception e)
                {
                    // Catching here keeps extraction and copy failures away from the outer catch,
                    // so they never raise the error box.
                    sw.WriteLine("Error while extracting/copying Flex:\n" + e.Message + "\n" + e.StackTrace);
                }
                finally
                {
                    // Close the output file
                    sw.Close();
                }

                return;
            }
            catch
            {
                MessageBox.Show("An error was encountered while copying/extracting the required files.\nYou may have hardware problems or insufficient disk space.\nPlease try to re-install Coral on another drive.", "Installation error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The generic exception is thrown after the user dismisses the box, so Main ends
                // with an unhandled error instead of returning normally.
                throw new Exception("Disk problem encountered.");
            }
        }

        /*!
        \brief Method for reading a registry key's value.
        
        \param regKey [in] the complete path to the registry subkey

        \returns the RegistryKey object found at regKey
        */
        public static RegistryKey getRegistryKey(string regKey)
        {
            // separate out all the subkeys in the string
            string[] subKeys = regKey.Split('\\');
            // Each hive is walked one segment at a time, and a null result or an exception
            // abandons that hive. Example: "SOFTWARE\A\B" opens HKCU\SOFTWARE, then \A, then \B,
            // and on the first failure the same walk restarts from HKLM.
            bool keyExists = true;

            // test if key exists in HKCU
            RegistryKey rk = Registry.CurrentUser;
            for (int i = 0; i < subKeys.Length; i++)
            {
                try
                {
                    // Segments are trimmed and opened read-only. rk is replaced by the child each
                    // time, so after a full walk it is the deepest key.
                    rk = rk.OpenSubKey(subKeys[i].Trim());
                    if (rk == null)
                    {
                        keyExists = false;
                        break;
                    }
                }
                catch (System.Exception e)
                {
                    if (sw != null)
                        sw.WriteLine("Can't find key " + subKeys[i] + " " + e.Message);
                    keyExists = false;
                    break;
                }
            }

            // if key exists return key value
            if (keyExists)
                return rk;


            // test if key exists in HKLM
            keyExists = true;
            // The flag is reset before the second walk. If this walk fails as well, the method
            // returns null.
            rk = Registry.LocalMachine;
            for (int i = 0; i < subKeys.Length; i++)
            {
                try
                {
                    rk = rk.OpenSubKey(subKeys[i].Trim());
                    if (rk == null)
                    {
                        keyExists = false;
                        break;
                    }
                }
                catch (System.Exception e)
                {
                    if (sw != null)
                        sw.WriteLine("Can't find key " + subKeys[i] + " " + e.Message);
                    keyExists = false;
                    break;
                }
            }

            // if key exists return key value
            if (keyExists)
                return rk;

            // no key found in HKCU or HKLM
            return null;
        }

        /*!
        \brief Method for creating new registry key.

        \param regKey [in] the complete path to the registry subkey

        \returns the RegistryKey created at regKey
        */
        public static RegistryKey createRegistryKey(string regKey)
        {
            // separate out all the subkeys in the string
            string[] subKeys = regKey.Split('\\');

            // Assume starting with HKLM
            RegistryKey rk = Registry.LocalMachine;


            // Each segment is opened writable under HKLM. A missing segment is created and then
            // reopened writable from its parent, so the next segment can be created beneath it. An
            // exception is logged and the loop moves on to the next segment.
            for (int i = 0; i < subKeys.Length; i++)
            {
                try
                {
                    RegistryKey parentKey = rk;
                    rk = rk.OpenSubKey(subKeys[i].Trim(), true);
                    if (rk == null)
                    {
                        parentKey.CreateSubKey(subKeys[i].Trim());
                        rk = parentKey.OpenSubKey(subKeys[i].Trim(), true);
                    }
                }
                catch (System.Exception e)
                {
                    sw.WriteLine("Registry error " + subKeys[i] + " " + e.Message);
                }
            }

            // Returns the key reached for the last segment.
            return rk;
        }

        /*!
        \brief Method for copying a directory and all its subdirectories and contents.

        \param srcDir [in] the complete path of the directory to copy
        \param destDir [in] the complete path to copy the source directory contents and subdirectories into

        \returns void
        */
        public static void copyFiles(string srcDir, string destDir)
        {
            // Get the current directory
            DirectoryInfo currDir = new DirectoryInfo(srcDir);

            // A file that fails to copy is logged and skipped. Failures listing the folder, or
            // creating a subfolder, propagate to the caller, which in Main is the inner catch.
            sw.WriteLine("Copying files from " + srcDir + " to " + destDir);
            // Get all the files inside the current directory
            FileInfo[] currDirFiles = currDir.GetFiles();

            for (int j = 0; j < currDirFiles.Length; j++)
            {
                sw.WriteLine("Current file: " + currDirFiles[j].Name);
                try
                {
                    // Overwrite is true, so files already in destDir are replaced.
                    currDirFiles[j].CopyTo(destDir + "\\" + currDirFiles[j].Name, true);
                }
                catch (Exception e)
                {
                    sw.WriteLine("Cannot copy current file. Error is " + e.Message);
                }
            }

            sw.WriteLine("Copying subdirectories");
            DirectoryInfo[] subDirs = currDir.GetDirectories();

            for (int k = 0; k < subDirs.Length; k++)
            {
                // Each subfolder is created in the destination before the recursive call, so every
                // recursive destDir exists. Example: copying C:\src, holding a.txt and lib\b.dll,
                // into D:\flex produces D:\flex\a.txt, then D:\flex\lib, then D:\flex\lib\b.dll.
                Directory.CreateDirectory(destDir + "\\" + subDirs[k].Name);
                copyFiles(subDirs[k].FullName, destDir + "\\" + subDirs[k].Name);
            }
        }
    }
}
