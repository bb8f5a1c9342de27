// Stand-in for PowerPoint as the host of the Coral add-in: opens the presentation named on the command line, loads
// the add-in, shows its commands and presses the button named on the command line (a ribbon id; with a
// CORAL_PPT_VERSION other than 12.0, the Tag of a command bar button).
using System;
using System.Xml;
using Microsoft.Office.Core;

namespace PowerPointHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: PowerPointHost.exe <presentation.ppt> [<button id or tag>]");
                return 2;
            }
            Host host = new Host();
            host.Open(System.IO.Path.GetFullPath(args[0]));
            host.Load();
            if (host.Application.ActivePresentation.Slides.Count > 0)
                host.Run(delegate { host.Application.ActivePresentation.Slides[1].Select(); });

            if (host.RibbonXml != null)
            {
                foreach (XmlElement control in host.Controls())
                    Console.WriteLine(host.Describe(control));
            }
            foreach (CommandBar bar in host.Application.CommandBars)
                Describe(bar.Name, bar.Controls);

            if (args.Length > 1)
            {
                Console.WriteLine("pressing " + args[1]);
                if (host.RibbonXml != null)
                    host.Press(args[1]);
                else
                {
                    CommandBarControl button = Find(host.Application.CommandBars, args[1]);
                    if (button == null)
                        throw new ArgumentException("No command bar button " + args[1]);
                    host.Click(button);
                }
                Console.WriteLine("done");
            }
            return 0;
        }

        private static void Describe(string aPath, CommandBarControls aControls)
        {
            foreach (CommandBarControl control in aControls)
            {
                Console.WriteLine(aPath + " / " + control.Caption + " [" + control.Tag + "]" + (control.Visible ? "" : " (hidden)"));
                if (control is CommandBarPopup)
                    Describe(aPath + " / " + control.Caption, ((CommandBarPopup)control).Controls);
            }
        }

        private static CommandBarControl Find(System.Collections.IEnumerable aControls, string aTag)
        {
            foreach (object item in aControls)
            {
                CommandBarControl found = null;
                if (item is CommandBar)
                    found = Find(((CommandBar)item).Controls, aTag);
                else if (((CommandBarControl)item).Tag == aTag)
                    found = (CommandBarControl)item;
                else if (item is CommandBarPopup)
                    found = Find(((CommandBarPopup)item).Controls, aTag);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
