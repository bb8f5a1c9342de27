using System;
using System.Windows.Forms;

namespace BelmevelLicense
{
    /// <summary>
    /// RegisterCoralPE.exe: the add-in runs it when neither a licence nor a trial file exists, and it
    /// shows the trial registration form.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new FormGetUserInfo());
        }
    }
}
