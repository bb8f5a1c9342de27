using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;
using System.Xml;
using AxShockwaveFlashObjects;
using Microsoft.Office.Interop.PowerPoint;
using TelbeTra.Base;

namespace Coral.Tests
{
    /// <summary>
    /// Starts a CoralPE dialog as Program.Main does after the licence check, on a presentation made for the
    /// test, and plays the movie's part: its ExternalInterface calls go through the Flash stand-in.
    /// </summary>
    public class DialogDriver
    {
        public readonly string Folder, PresentationFile, PublishXml;
        public readonly Presentation Presentation;

        /// <summary>A presentation of slides 256 to 259 with its _coral_files folder and the given publish.xml content.</summary>
        public DialogDriver(string publishContent)
        {
            TestEnvironment.Init();
            Folder = TestEnvironment.NewTempDir("dialog");
            PresentationFile = Path.Combine(Folder, "lesson.ppt");
            File.WriteAllText(PresentationFile, "<presentation><slide id='256'/><slide id='257'/><slide id='258'/><slide id='259'/></presentation>");
            string coralFiles = Path.Combine(Folder, "lesson_coral_files");
            Directory.CreateDirectory(coralFiles);
            PublishXml = Path.Combine(coralFiles, "publish.xml");
            File.WriteAllText(PublishXml, "<coral:PublishPresentation xmlns:coral='urn:publish-schema'>" + publishContent + "</coral:PublishPresentation>");
            // The per-user files the add-in keeps; the dialogs hold them open.
            string appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Coral");
            Directory.CreateDirectory(Path.Combine(appData, "players"));
            File.WriteAllText(Path.Combine(appData, "coral-settings.xml"), "<CoralSettings/>");
            File.WriteAllText(Path.Combine(appData, "players", "coral-players.xml"), "<players/>");
            Presentation = new ApplicationClass().Presentations.Open(PresentationFile);
        }

        /// <summary>Sets Globals from the launcher's arguments and creates the class named by args[3].</summary>
        public Form Start(string className, int slideId)
        {
            Globals.PPTFILEPATH = Folder;
            Globals.PPTFILENAME = "lesson.ppt";
            Globals.PPTJUPFILEFOLDER = Path.GetDirectoryName(PublishXml);
            Globals.SELECTEDSLIDEID = slideId;
            return (Form)Activator.CreateInstance(typeof(Globals).Assembly.GetType("TelbeTra." + className));
        }

        /// <summary>Shows the form modally, as Program.Main does, and runs the movie's script once it is up.</summary>
        public static void Run(Form form, Action<Form> script)
        {
            Exception failure = null;
            WhenShown(form.GetType(), f =>
            {
                try { script(f); }
                catch (Exception e) { failure = e; }
                if (f.Visible)
                {
                    Call(f, "extShowXButton");
                    f.Dispose();
                }
            });
            // A dialog left open (a message box from the product's error handler, say) fails the test.
            using (new System.Threading.Timer(_ => form.BeginInvoke((Action)delegate
            {
                failure = failure ?? new TimeoutException("Still open: " + string.Join(", ", Application.OpenForms.Cast<Form>()
                    .Select(f => f.Text + " " + f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f))));
                foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().ToList()) f.DialogResult = DialogResult.Cancel;
            }), null, 30000, System.Threading.Timeout.Infinite))
                form.ShowDialog();
            if (failure != null) throw new Exception("Dialog script failed", failure);
        }

        /// <summary>Runs the script on the next shown form of the given type (a dialog that another dialog opens).</summary>
        public static void WhenShown(Type type, Action<Form> script)
        {
            EventHandler idle = null;
            idle = delegate
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => type.IsInstanceOfType(f) && f.Visible);
                if (form == null) return;
                Application.Idle -= idle;
                script(form);
            };
            Application.Idle += idle;
        }

        /// <summary>Makes one ExternalInterface call from the movie and decodes the answer (string, double, bool, list or null).</summary>
        public static object Call(Form form, string name, params object[] args)
        {
            AxShockwaveFlash flash = AllControls(form).OfType<AxShockwaveFlash>().First();
            StringBuilder sb = new StringBuilder("<invoke name=\"" + name + "\" returntype=\"xml\"><arguments>");
            foreach (object arg in args) sb.Append(Encode(arg));
            string answer = flash.RaiseFlashCall(sb.Append("</arguments></invoke>").ToString());
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(answer);
            return Decode(doc.DocumentElement);
        }

        public static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in AllControls(c)) yield return child;
            }
        }

        private static string Encode(object arg)
        {
            if (arg is bool) return (bool)arg ? "<true/>" : "<false/>";
            if (arg is int) return "<number>" + arg + "</number>";
            if (arg is string[])
                return "<array>" + string.Concat(((string[])arg).Select((s, i) => "<property id=\"" + i + "\">" + Encode(s) + "</property>")) + "</array>";
            return "<string>" + System.Security.SecurityElement.Escape((string)arg) + "</string>";
        }

        private static object Decode(XmlElement e)
        {
            switch (e.Name)
            {
                case "string": return e.InnerText;
                case "number": return double.Parse(e.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                case "true": return true;
                case "false": return false;
                case "array": return e.SelectNodes("property/*").Cast<XmlElement>().Select(Decode).ToList();
                default: return null;
            }
        }

        /// <summary>publish.xml as it is now on disk.</summary>
        public XmlDocument ReadPublishXml()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(PublishXml);
            return doc;
        }
    }
}
