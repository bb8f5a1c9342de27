/*
 * Tests of the add-in DravaNo.Connect drive it through the host's ribbon or command bars (Press,
 * Click, Describe), through its private methods and fields by reflection, and by reading the XML
 * files it writes. Each test creates hosts with NewHost, builds a two-slide presentation in its
 * own temp folder with MakePresentation and loads the add-in. Several tests then open the Coral
 * files with CheckBelmevelFilesExistence before the step under test. The constructor empties the
 * per-user Coral folder. Dispose clears CORAL_PPT_VERSION and unloads each tracked host whose
 * add-in still holds _applicationObject.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using PowerPointHost;
using Xunit;

namespace Coral.Tests
{
    /// <summary>
    /// The add-in (DravaNo.Connect) loaded by the PowerPoint host stand-in on a presentation made in the Office stand-in.
    /// Commands start behind the licence check: the tests call the code ProcessClick runs after it.
    /// </summary>
    public class AddinTests : IDisposable
    {
        /// <summary>
        /// Player id the first test looks for: its edit menu entry is expected with id
        /// "dmnEditPlayer" and tag "TemplateForm", each followed by this id.
        /// </summary>
        private const string DefaultPlayer = "6f1c2a8e-3b4d-4e5f-9a0b-1c2d3e4f5a6b";
        /// <summary>
        /// Per-user Coral folder under ApplicationData, where the tests expect coral-settings.xml,
        /// coralpe.lic and players/coral-players.xml.
        /// </summary>
        private readonly string coral;
        private readonly string dir;
        /// <summary>
        /// Every host made by NewHost, so Dispose reaches them even when an assertion ends a test
        /// early.
        /// </summary>
        private readonly List<Host> hosts = new List<Host>();

        public AddinTests()
        {
            TestEnvironment.Init();
            coral = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Coral");
            // A new user: the add-in creates its per-user files at load (other classes leave partial ones).
            if (Directory.Exists(coral))
                Directory.Delete(coral, true);
            dir = TestEnvironment.NewTempDir("addin");
        }

        public void Dispose()
        {
            // Environment variables are process-wide, so the "11.0" set by the command bar test is
            // cleared here and does not carry into later tests.
            Environment.SetEnvironmentVariable("CORAL_PPT_VERSION", null);
            foreach (Host host in hosts)
                if (host.AddIn != null && host.AddIn.GetType().GetField("_applicationObject", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.AddIn) != null)
                    host.Unload();
        }

        private Host NewHost()
        {
            Host host = new Host();
            hosts.Add(host);
            return host;
        }

        private Presentation MakePresentation(Host host, string name)
        {
            // Slide 1 uses the title layout with the title "Welcome", and slide 2 the text layout.
            // The file is saved in this test's folder under the name given, so the Coral files
            // folder later appears beside it; for example, Lesson.ppt gives Lesson_coral_files.
            Presentation pres = host.Application.Presentations.Add(MsoTriState.msoTrue);
            pres.Slides.Add(1, PpSlideLayout.ppLayoutTitle).Shapes.Title.TextFrame.TextRange.Text = "Welcome";
            pres.Slides.Add(2, PpSlideLayout.ppLayoutText);
            pres.SaveAs(Path.Combine(dir, name));
            return pres;
        }

        private static object Call(Host host, string method, params object[] args)
        {
            try
            {
                // Looks the method up by name among the non-public instance methods of
                // DravaNo.Connect and runs it on the host's add-in; unwrapping
                // TargetInvocationException lets a test see the add-in's own exception rather than
                // the reflection wrapper.
                return typeof(DravaNo.Connect).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host.AddIn, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        private static string Field(string file, string xpath, string ns)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("coral", ns);
            // The prefix coral is bound to ns for the query; when nothing matches,
            // SelectSingleNode gives null and reading InnerText throws NullReferenceException.
            return doc.SelectSingleNode(xpath, nsmgr).InnerText;
        }

        private void SetUserMode(string mode)
        {
            string settings = Path.Combine(coral, "coral-settings.xml");
            XmlDocument doc = new XmlDocument();
            // The settings file must already exist, so some host has to have loaded before this is
            // called.
            doc.Load(settings);
            doc.DocumentElement["UserMode"].InnerText = mode;
            doc.Save(settings);
        }

        private XmlElement Control(Host host, string id)
        {
            // Returns the first control in the host's list whose id attribute matches, or null
            // when none does.
            return host.Controls().Find(c => c.GetAttribute("id") == id);
        }

        [Fact]
        public void Load_CreatesSettingsAndPlayers_AndTheRibbonAnswers()
        {
            Host host = NewHost();
            MakePresentation(host, "Lesson.ppt");
            host.Load();

            Assert.True(File.Exists(Path.Combine(coral, "coral-settings.xml")));
            // A new user's settings start in Standard mode.
            Assert.Equal("Standard", Field(Path.Combine(coral, "coral-settings.xml"), "coral:Global/UserMode", "urn:coral-settings-schema"));
            Assert.Equal("customUI", host.RibbonXml.DocumentElement.LocalName);
            // Assert.Same checks identity: the add-in must keep the host's own ribbon object in
            // its private _rCurrentRibbon field.
            Assert.Same(host.Ribbon, typeof(DravaNo.Connect).GetField("_rCurrentRibbon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.AddIn));

            Assert.Equal("button btnPublishWizard: Publish Wizard [publishwizard.png]", host.Describe(Control(host, "btnPublishWizard")));
            // In Standard mode btnSyncTimings is hidden and btnSwitchToAdvanced shown;
            // SwitchingMode_WritesUserMode expects btnSyncTimings to be shown once the mode is
            // Advanced.
            Assert.EndsWith("(hidden)", host.Describe(Control(host, "btnSyncTimings")));
            Assert.DoesNotContain("(hidden)", host.Describe(Control(host, "btnSwitchToAdvanced")));
            Assert.Equal("P", host.Call("GetKeyTip", new RibbonControl(Control(host, "btnPublishWizard"))));
            // Every control with a getKeytip callback, except tabs, must get its own key tip. The
            // answers go into a set and the counts are compared, so two controls that both answer
            // "P" make the set one smaller than the list.
            List<XmlElement> tipped = host.Controls().FindAll(c => c.HasAttribute("getKeytip") && c.LocalName != "tab");
            Assert.Equal(tipped.Count, new HashSet<object>(tipped.ConvertAll(c => host.Call("GetKeyTip", new RibbonControl(c)))).Count);

            // The player menus list the players, copied from the install folder on first use.
            XmlElement edit = Control(host, "dmnEditPlayer" + DefaultPlayer);
            Assert.Equal("TemplateForm" + DefaultPlayer, edit.GetAttribute("tag"));
            Assert.True(File.Exists(Path.Combine(coral, "players", "coral-players.xml")));
        }

        [Fact]
        public void Opening_CreatesTheCoralFilesAndTags_AndARenamedCopyIsRecognisedByItsTags()
        {
            Host host = NewHost();
            Presentation pres = MakePresentation(host, "Lesson.ppt");
            host.Load();
            // On a presentation with no Coral tags yet, this is expected to return true, create
            // Lesson_coral_files/publish.xml next to Lesson.ppt and tag the presentation.
            host.Run(delegate { Assert.True((bool)Call(host, "CheckBelmevelFilesExistence", pres)); });

            string publish = Path.Combine(dir, "Lesson_coral_files", "publish.xml");
            Assert.True(File.Exists(publish));
            Assert.Equal(Path.Combine(dir, "Lesson_coral_files"), pres.Tags["cor_file_path"].Replace('\\', '/'));
            Assert.Equal("Lesson", pres.Tags["ppt_file_name"]);
            // The cor_random_no tag and the PresentationID in publish.xml hold the same value.
            Assert.Equal(pres.Tags["cor_random_no"], Field(publish, "coral:PublishPresentation/PresentationID", "urn:publish-schema"));

            // The copy carries Lesson's tags, so its cor_file_path still names Lesson_coral_files.
            // The add-in is expected to report the new folder in a dialog and write
            // Renamed_coral_files/publish.xml with the copy's id and a Filename ending in
            // Renamed.ppt.
            File.Copy(Path.Combine(dir, "Lesson.ppt"), Path.Combine(dir, "Renamed.ppt"));
            Presentation renamed = host.Open(Path.Combine(dir, "Renamed.ppt"));
            host.Run(delegate { Assert.True((bool)Call(host, "CheckBelmevelFilesExistence", renamed)); });

            string copied = Path.Combine(dir, "Renamed_coral_files", "publish.xml");
            Assert.Contains(host.Dialogs, d => d.Contains("Renamed_coral_files"));
            Assert.Equal(renamed.Tags["cor_random_no"], Field(copied, "coral:PublishPresentation/PresentationID", "urn:publish-schema"));
            Assert.EndsWith("Renamed.ppt", Field(copied, "coral:PublishPresentation/Filename", "urn:publish-schema"));
        }

        [Fact]
        public void SelectingASlideWithACallout_SwitchesTheButtonToEdit()
        {
            Host first = NewHost();
            Presentation pres = MakePresentation(first, "Lesson.ppt");
            first.Load();
            first.Run(delegate { Call(first, "CheckBelmevelFilesExistence", pres); });
            // The first host makes the Coral files and is unloaded; the mode is set to Advanced
            // before the second host loads.
            first.Unload();
            SetUserMode("Advanced");
            Host host = NewHost();
            host.Load();

            string publish = Path.Combine(dir, "Lesson_coral_files", "publish.xml");
            XmlDocument doc = new XmlDocument();
            doc.Load(publish);
            // A callout for slide 2 is added straight into publish.xml, as if a dialog had saved
            // it.
            XmlElement callout = doc.CreateElement("Callout");
            callout.SetAttribute("slideId", pres.Slides[2].SlideID.ToString());
            doc.DocumentElement["Callouts"].AppendChild(callout);
            doc.Save(publish);

            host.Run(delegate { pres.Slides[1].Select(); });
            Assert.EndsWith("(hidden)", host.Describe(Control(host, "btnEditCallout")));
            // Selecting slide 2, which now has a callout, must invalidate btnEditCallout, then
            // show it and hide btnInsertCallout; slide 1 has no callout, so Edit stays hidden
            // there.
            host.Run(delegate { pres.Slides[2].Select(); });
            Assert.Contains("btnEditCallout", host.Ribbon.Invalidated);
            Assert.DoesNotContain("(hidden)", host.Describe(Control(host, "btnEditCallout")));
            Assert.EndsWith("(hidden)", host.Describe(Control(host, "btnInsertCallout")));
        }

        [Fact]
        public void ACommand_IsRefusedAtTheLicenceCheck()
        {
            Host host = NewHost();
            MakePresentation(host, "Lesson.ppt");
            host.Load();
            string licence = Path.Combine(coral, "coralpe.lic");
            // Any text that is not a valid licence; the finally deletes it even when Press throws.
            File.WriteAllText(licence, "not a licence");
            try
            {
                // Press goes through the ribbon handler, so unlike the other tests this one runs
                // the licence check itself.
                host.Press("btnPublishWizard");
            }
            finally
            {
                File.Delete(licence);
            }
            string message = new TelbeTra.Base.LangResourceLoader().GetMessageValue("LicenseInvalid");
            // The refusal shows exactly one dialog, the LicenseInvalid text after "Coral - License
            // Error: ", and leaves _appProcess null, so no CoralPE was started.
            Assert.Equal(new[] { "Coral - License Error: " + message }, host.Dialogs.ToArray());
            Assert.Null(typeof(DravaNo.Connect).GetField("_appProcess", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.AddIn));
        }

        [Fact]
        public void BehindTheCheck_RunFlashWindowStartsCoralPEWithTheArguments()
        {
            Host host = NewHost();
            Presentation pres = MakePresentation(host, "Lesson.ppt");
            host.Load();
            host.Run(delegate { Call(host, "CheckBelmevelFilesExistence", pres); });
            host.Run(delegate { pres.Slides[2].Select(); });

            // Called directly, past the licence check. The expected command line is the
            // presentation's folder, its file name and its Coral files folder, each quoted, then
            // the command, this process's main window handle and the SlideID of the selected slide
            // 2, separated by single spaces and ending with one trailing space.
            Call(host, "RunFlashWindow", "InsertCallout", pres);
            Process process = (Process)typeof(DravaNo.Connect).GetField("_appProcess", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.AddIn);
            try
            {
                Assert.Equal(TestEnvironment.InstallDir + "CoralPE.exe", process.StartInfo.FileName);
                Assert.Equal("\"" + dir + "\" \"Lesson.ppt\" \"" + dir + "\\Lesson_coral_files\" InsertCallout "
                    + Process.GetCurrentProcess().MainWindowHandle + " " + pres.Slides[2].SlideID + " ", process.StartInfo.Arguments);
                // Another presentation deactivates the lesson's window while CoralPE runs
                host.Run(delegate { MakePresentation(host, "Other.ppt"); });
            }
            finally
            {
                // CoralPE may still be running when the assertions end, so it is killed here
                // rather than left behind.
                if (!process.HasExited)
                    process.Kill();
            }
        }

        [Fact]
        public void ImportNarration_OnASlideWithANarration_AsksBeforeOverwriting()
        {
            Host host = NewHost();
            Presentation pres = MakePresentation(host, "Lesson.pptm");
            host.Load();
            host.Run(delegate { Call(host, "CheckBelmevelFilesExistence", pres); });
            host.Run(delegate { pres.Slides[1].Select(); });
            string narration = Path.Combine(dir, "Lesson_coral_files", "narration");
            Directory.CreateDirectory(narration);
            // Narration files are named after the SlideID padded to five digits; for example,
            // SlideID 256 gives slide00256.mp3. The file is written empty.
            File.WriteAllText(Path.Combine(narration, "slide" + pres.Slides[1].SlideID.ToString("D5") + ".mp3"), "");

            // Answering No to the overwrite question makes the check return false.
            host.Answer = System.Windows.Forms.DialogResult.No;
            host.Run(delegate { Assert.False((bool)Call(host, "CheckIfNoNarrationExistsOrUserWillOverwrite")); });
        }

        [Fact]
        public void SwitchingMode_WritesUserMode()
        {
            Host host = NewHost();
            MakePresentation(host, "Lesson.ppt");
            host.Load();
            SetUserMode("Standard");
            // Switching to Advanced must be written to coral-settings.xml, and a host loaded
            // afterwards must show btnSyncTimings, which is hidden in Standard mode.
            Call(host, "UpdateRibbonMenuStateToGlobalXML", "Advanced");
            Assert.Equal("Advanced", Field(Path.Combine(coral, "coral-settings.xml"), "coral:Global/UserMode", "urn:coral-settings-schema"));

            Host next = NewHost();
            next.Load();
            Assert.DoesNotContain("(hidden)", next.Describe(Control(next, "btnSyncTimings")));
        }

        [Fact]
        public void BeforeOffice2007_TheToolbarMenuAndShortcutMenusAreBuilt_AndAButtonRunsTheCommand()
        {
            // With version 11.0 the host offers no ribbon (RibbonXml is null), and the add-in
            // builds command bars instead.
            Environment.SetEnvironmentVariable("CORAL_PPT_VERSION", "11.0");
            Host host = NewHost();
            MakePresentation(host, "Lesson.ppt");
            host.Load();
            Assert.Null(host.RibbonXml);

            CommandBar toolbar = host.Application.CommandBars["Coral Toolbar"];
            // The toolbar must hold 21 controls, and each of the four bars must get a "&Coral"
            // popup with at least one control.
            Assert.Equal(21, toolbar.Controls.Count);
            foreach (string bar in new[] { "Menu Bar", "Frames", "Thumbnails", "Shapes" })
            {
                CommandBarPopup popup = null;
                foreach (CommandBarControl control in host.Application.CommandBars[bar].Controls)
                    if (control.Caption == "&Coral")
                        popup = (CommandBarPopup)control;
                Assert.True(popup.Controls.Count > 0, bar);
            }

            CommandBarControl help = null, manageCallouts = null;
            foreach (CommandBarControl control in toolbar.Controls)
                if (control.Tag == "toolbar_BelmevelHelp")
                    help = control;
                else if (control.Tag == "toolbar_ManageCallouts")
                    manageCallouts = control;
            Assert.Equal("Manage Callouts", manageCallouts.Caption);
            // Clicking the help toolbar button runs its command; the only dialog expected is
            // HelpNotFound after "Coral: ".
            host.Click(help);
            string message = new TelbeTra.Base.LangResourceLoader().GetMessageValue("HelpNotFound");
            Assert.Equal(new[] { "Coral: " + message }, host.Dialogs.ToArray());
        }
    }
}
