using System;
using System.Runtime.InteropServices;

namespace TelbeTra.Util
{
    /// <summary>
    /// Opens a published or previewed player the way the user opens a file: through the shell,
    /// in the program that handles .html files (the web browser).
    /// </summary>
    public class PublishUtil
    {
        [DllImport("shell32.dll", EntryPoint = "ShellExecute")]
        private static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        private const int SW_SHOWNORMAL = 1;

        public static void LaunchPlayer(string strPlayerFile)
        {
            ShellExecute(IntPtr.Zero, "open", strPlayerFile, null, null, SW_SHOWNORMAL);
        }
    }
}
