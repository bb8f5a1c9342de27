/*
 * Runs the diskid32.exe tool found under the install path read from the registry and returns its
 * standard output and error joined by a newline, or a message string if the lookup or the run
 * fails. The two parsers take that text line by line and keep the value after the first colon of a
 * labelled line, so executeDiskId32 must run first to supply their input.
 */
using System;
using System.Diagnostics;
using System.IO;
using TelbeTra.Base;

namespace TelbeTra.Util
{
	public class MachineInfoExtractor
	{
		public static String executeDiskId32()
		{
			Process process;
            string belmevelInstallPath;

            try
            {
                belmevelInstallPath = BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH);
            }
            catch (System.Exception e)
            {
                // Only a NullReferenceException from the lookup is treated as a missing registry
                // value; any other failure gives the generic message, and either way the caller
                // receives a message instead of tool output.
                if (e is System.NullReferenceException)
                {
                    return Constants.PRODUCTNAME + " path not found in registry. Maybe it's not installed?";
                }
                else
                {
                    return "Unknown error.";
                }            
            }

            string diskId32FullPath = belmevelInstallPath + "\\diskid32.exe";
            
            string diskId32Output = "";

			Console.WriteLine("Creating DiskId32 process");
			Console.WriteLine("[" + diskId32FullPath + "]");

			process = new Process();
            process.EnableRaisingEvents = false;
            process.StartInfo.CreateNoWindow = true;
            // Shell execution must be off for standard output and error to be redirected.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.FileName = diskId32FullPath;
            process.StartInfo.Arguments = "";
            
			try
			{
				process.Start();

				StreamReader process_output = process.StandardOutput;
				StreamReader process_error = process.StandardError;

				process.WaitForExit();

				// Hopefully the errorstream merges when you read from the output or vice versa. 
				// If not we need to create a thread to catch them.
				diskId32Output = process_output.ReadToEnd().Trim() + "\n" + process_error.ReadToEnd().Trim();
			}
			catch (Exception e)
			{
                diskId32Output += "Error encountered.\n" + e.Message + "\n" + e.Data + diskId32Output;
			}
			
            return diskId32Output;
		}

		public static String getMacAddress(String aDiskIdResult)
		{
			string[] lines = aDiskIdResult.Split('\n');

			string macAddress = string.Empty;

			for (int i = 0; i < lines.Length; i++)
			{
				String curLine = (String) lines[i];

				if (curLine.Contains("MAC Address:"))
				{
                    macAddress = curLine;
                    // Keeps the text after the first colon, so "MAC Address: 00-11" yields "00-11"
                    // after trimming; later matching lines overwrite earlier ones, and an empty
                    // string is returned when none match.
                    macAddress = macAddress.Substring(macAddress.IndexOf(':') + 1);
					macAddress = macAddress.Trim();
				}
			}
			return macAddress;
		}

		public static String getDriveSerialNo(String aDiskIdResult)
		{
			string[] lines = aDiskIdResult.Split('\n');

			string serNo = string.Empty;

			for (int i = 0; i < lines.Length; i++)
			{
				String curLine = (String) lines[i];
				
				if (curLine.Contains("Drive Serial Number"))
				{
					serNo = curLine;
					// Same rule as for the MAC address: the last line with the label wins and only
					// the trimmed text after its first colon is kept.
					serNo = serNo.Substring(serNo.IndexOf(':') + 1);
					serNo = serNo.Trim();
				}
			}
			return serNo;
		}
	}

}
