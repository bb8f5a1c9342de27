using System;
using System.Runtime.InteropServices;

namespace TelbeTra.Base
{
    /// <summary>
    /// Hands a publish notice to the user's mail program through the shell (a mailto: address),
    /// with the published zip file as the attachment when there is one.
    /// </summary>
    public class Mail
    {
        [DllImport("shell32.dll", EntryPoint = "ShellExecute")]
        private static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        private const int SW_SHOWNORMAL = 1;

        public static void SendMail(string strSubject, string strMessage, string strAttachment)
        {
            string strMailTo = "mailto:?subject=" + Uri.EscapeDataString(strSubject)
                + "&body=" + Uri.EscapeDataString(strMessage);
            if (!string.IsNullOrEmpty(strAttachment))
            {
                strMailTo += "&attachment=" + Uri.EscapeDataString("\"" + strAttachment + "\"");
            }
            ShellExecute(IntPtr.Zero, "open", strMailTo, null, null, SW_SHOWNORMAL);
        }
    }
}
