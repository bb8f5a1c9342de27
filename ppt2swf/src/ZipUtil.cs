/*
 * Copies directory trees and builds zip archives by running an external zip tool as a hidden child
 * process. Zip logs the tool's output and error streams and returns the path of the archive it
 * asked the tool to write.
 */
using System;
using System.IO;
using System.Diagnostics;
using log4net;

namespace ppt2swf {
	public class ZipUtil {
		/// <summary>
		/// Copies every file and then recreates each subdirectory and recurses into it. The
		/// destination folder must already exist, and File.Copy without overwrite throws if a file
		/// with the same name is already there.
		/// </summary>
		public static void CopyFiles(string strFolderSrc, string strFolderDest) {
			string[] files = Directory.GetFiles(strFolderSrc);
			foreach (string file in files) {
				string destFile = strFolderDest + Path.DirectorySeparatorChar + file.Substring(file.LastIndexOf(Path.DirectorySeparatorChar) + 1);
				File.Copy(file, destFile);
			}
			string[] dirs = Directory.GetDirectories(strFolderSrc);
			foreach (string dir in dirs) {
				string destDir = strFolderDest + Path.DirectorySeparatorChar + dir.Substring(dir.LastIndexOf(Path.DirectorySeparatorChar) + 1);
				Directory.CreateDirectory(destDir);
				CopyFiles(dir, destDir);
			}
		}

		public static string Zip(ILog logger, string strZipOutputDirectory, string filename, string strDirectoryToZip) {
			// The wildcard is appended directly, so the caller must pass a path ending in a
			// separator: "C:\work\slides\" becomes "C:\work\slides\*.*".
			strDirectoryToZip = strDirectoryToZip.Trim() + "*.*";
			string zipFile = strZipOutputDirectory + Path.DirectorySeparatorChar + filename + ".zip";
			Process zipper = new Process();
			zipper.StartInfo.FileName = Constants.ZIP_TOOL_EXE;
			zipper.StartInfo.WorkingDirectory = strZipOutputDirectory;
			zipper.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			zipper.StartInfo.UseShellExecute = false;
			zipper.StartInfo.CreateNoWindow = true;
			zipper.StartInfo.RedirectStandardOutput = true;
			zipper.StartInfo.RedirectStandardError = true;
			zipper.StartInfo.Arguments = String.Format(Constants.ZIP_TOOL_COMMAND_STRING, zipFile.Trim(), strDirectoryToZip.Trim());
			logger.Debug("Zip Args: " + zipper.StartInfo.Arguments);
			zipper.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs e) {
				if (e.Data != null) logger.Debug("Zipper Error: " + e.Data);
			};
			zipper.Start();
			// Stderr is drained asynchronously while stdout is read to the end on this thread, so
			// neither pipe can fill up and stall the tool.
			zipper.BeginErrorReadLine();
			StreamReader output = zipper.StandardOutput;
			logger.Debug("Zipper Output: " + output.ReadToEnd());
			zipper.WaitForExit();
			zipper.Close();
			logger.Debug("Zip output file: " + zipFile);
			// The path is built before the run and is returned whatever the tool's exit code.
			return zipFile;
		}
	}
}
