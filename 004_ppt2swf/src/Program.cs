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
            PptConverter cc = new PptConverter(pres, outDir, "J:\\temp\\1\\", "C:\\Program Files\\Fenvivan Scientific\\Coral\\", "en");
            
            cc.CleanupFiles = false;

            cc.convertSlides(PptConverter.ConvertSettings.CONVERT_ALL);
        }
    }
}
