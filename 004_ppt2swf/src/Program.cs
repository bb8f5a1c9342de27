using System;
using System.IO;
using Application = Microsoft.Office.Interop.PowerPoint.Application;
using Presentation = Microsoft.Office.Interop.PowerPoint.Presentation;


namespace ppt2swf
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {

            Application oPpt = new Microsoft.Office.Interop.PowerPoint.Application();
            Presentation pres = oPpt.ActivePresentation;

            string outDir = pres.Path + "\\" + Path.GetFileNameWithoutExtension(pres.Name) + "_coral_files\\";
            string installDir = (string)Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Example Vendor\\Coral\\Coral").GetValue("Install Path");
            PptConverter cc = new PptConverter(pres, outDir, Path.GetTempPath(), installDir, "en");
            
            cc.CleanupFiles = false;

            if (!cc.convertSlides(PptConverter.ConvertSettings.CONVERT_ALL))
                throw cc.getException();
            Console.WriteLine(cc.getTempOutputDir());
        }
    }
}
