/*
 * Converts the presentation open in the running PowerPoint with every visible, published slide. It
 * takes the settings from the <name>_coral_files folder beside the presentation and the install
 * folder from the registry. Sources are kept, a failure rethrows the stored exception, and the
 * temp output folder is printed.
 */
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

            string configDir = pres.Path + "\\" + Path.GetFileNameWithoutExtension(pres.Name) + "_coral_files\\";
            string installDir = (string)Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Example Vendor\\Coral\\Coral").GetValue("Install Path");
            PptConverter converter = new PptConverter(pres, configDir, Path.GetTempPath(), installDir, "en");
            
            converter.CleanupFiles = false;

            if (!converter.convertSlides(PptConverter.ConvertSettings.CONVERT_ALL))
                throw converter.getException();
            Console.WriteLine(converter.getTempOutputDir());
        }
    }
}
