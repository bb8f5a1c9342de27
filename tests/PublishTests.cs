/*
 * Runs the publish jobs the way the launcher does. Start fills the static Globals with the deck's
 * folder, file name, companion folder and slide, then constructs the named class by reflection; by
 * the time the constructor returns, the job's output can be checked. Each test gets a uniquely
 * named three-slide deck with settings files written by WriteSettings, adjusts them through
 * SetGlobal, and registers answers on Dialogs before starting a job, while a background thread
 * answers forms as they open. FtpServer runs a local vsftpd for the upload tests, and Flash drives
 * the embedded movie's external calls in the wizard and attachment forms.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using AxShockwaveFlashObjects;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using TelbeTra;
using TelbeTra.Base;
using TelbeTra.Util;
using Xunit;

namespace Coral.Tests
{
    /// <summary>
    /// Preview a slide or the presentation, the publish wizard, publish to the web
    /// (folder, zip, FTP) and to an LMS. Each job starts as Program.Main starts it behind the licence
    /// check, on a 3-slide presentation with a callout (slide 1), a quiz with an image (slide 2), an attached
    /// file (slide 3), a link to the whole presentation and two custom tabs. Dialogs are answered the way a user would.
    /// </summary>
    public class PublishTests : IDisposable
    {
        /// <summary>
        /// name ends in six hex digits of a new GUID, so each test's deck, companion folder, output
        /// and temp preview folder differ from other tests'.
        /// </summary>
        private readonly string dir, name, coralFolder, output, appData;
        private readonly Presentation pres;
        /// <summary>
        /// Created with the test instance, so its watcher thread runs from before the test body
        /// until Dispose stops it.
        /// </summary>
        private readonly Dialogs dialogs = new Dialogs();

        /// <summary>
        /// The players list is copied into APPDATA each time, overwriting any old copy, because
        /// PlayerId reads it from there.
        /// </summary>
        public PublishTests()
        {
            TestEnvironment.Init();
            appData = Environment.GetEnvironmentVariable("APPDATA") + "/Coral";
            Directory.CreateDirectory(appData + "/players");
            File.Copy(TestEnvironment.InstallDir + "players/coral-players.xml", appData + "/players/coral-players.xml", true);

            dir = TestEnvironment.NewTempDir("publish");
            output = Path.Combine(dir, "out");
            name = "course" + Guid.NewGuid().ToString("N").Substring(0, 6);
            coralFolder = Path.Combine(dir, name + "_coral_files");
            Directory.CreateDirectory(coralFolder);

            Microsoft.Office.Interop.PowerPoint.Application app = new ApplicationClass();
            pres = app.Presentations.Add();
            // Each slide uses the title layout, titled Slide 1 to Slide 3.
            for (int i = 1; i <= 3; i++)
                pres.Slides.Add(i, PpSlideLayout.ppLayoutTitle).Shapes.Title.TextFrame.TextRange.Text = "Slide " + i;
            // Saved before WriteSettings, which needs the slides' IDs.
            pres.SaveAs(Path.Combine(dir, name + ".ppt"));
            // Plain text files used as the attached handout and the quiz image; AssertCourseData
            // checks their copies by content.
            File.WriteAllText(Path.Combine(dir, "handout.txt"), "handout");
            File.WriteAllText(Path.Combine(dir, "diagram.png"), "diagram");

            WriteSettings();
        }

        /// <summary>
        /// xUnit calls this after each test: the dialog watcher stops at its next wake and the deck
        /// is closed.
        /// </summary>
        public void Dispose()
        {
            dialogs.Dispose();
            pres.Close();
        }

        /// <summary>
        /// SlideID of the slide at a 1-based index.
        /// </summary>
        private int SlideId(int index) { return pres.Slides[index].SlideID; }

        /// <summary>The settings files as the add-in and the wizard leave them for this presentation.</summary>
        private void WriteSettings()
        {
            // Global settings: web mode, prompt before overwriting, launch after publishing, no
            // zip, FTP or e-mail, and one selected location, output. Tests change single values
            // later with SetGlobal.
            File.WriteAllText(appData + "/coral-settings.xml", "<?xml version='1.0' encoding='utf-8'?><coral:Global xmlns:coral='urn:coral-settings-schema'>"
                + "<Version>3.2.0</Version><PublishMode>Web</PublishMode><OutputOptions><PromptOverwrite>Y</PromptOverwrite><LaunchAuto>Y</LaunchAuto>"
                + "<Zip>N</Zip><Ftp>N</Ftp><Email>N</Email><PublishLocation><Location id='1'><OptionValue>" + output + "</OptionValue><Selected>Y</Selected>"
                + "</Location></PublishLocation></OutputOptions><FlashCompSettings><TimingBtwAnimations>1</TimingBtwAnimations><SlideDuration>5</SlideDuration>"
                + "</FlashCompSettings><LastUsedSettings><PlayerTemplate>" + PlayerId() + "</PlayerTemplate></LastUsedSettings></coral:Global>");

            // Every slide is titled, shown in the table of contents and published.
            string slides = "", id1 = SlideId(1).ToString(), id2 = SlideId(2).ToString(), id3 = SlideId(3).ToString();
            for (int i = 1; i <= 3; i++)
                slides += "<Slide id='" + SlideId(i) + "'><Title>Slide " + i + "</Title><DisplayInTOC>Y</DisplayInTOC><PublishSlide>Y</PublishSlide></Slide>";
            // Content the course data must carry: a callout on slide 1, a quiz with an image on
            // slide 2, a file attachment on slide 3 and a link under slideId 0. Of the three
            // custom tabs, AssertCourseData expects only Glossary and Credits, not the one with id
            // 999.
            File.WriteAllText(Path.Combine(coralFolder, "publish.xml"), "<?xml version='1.0' encoding='utf-8'?><coral:PublishPresentation xmlns:coral='urn:publish-schema'>"
                + "<Version>3.2.0</Version><PresentationID>1</PresentationID><Title>" + name + "</Title><LmsSettings><Identifier>" + name + "</Identifier>"
                + "<Title>Course</Title><LessonIdentifier>L1</LessonIdentifier><LessonTitle>Lesson</LessonTitle><SlidesForPass>2</SlidesForPass><PassStatus>passed</PassStatus>"
                + "<FailStatus>failed</FailStatus><PassingScore>80</PassingScore></LmsSettings><PlayerSettings><AllowNav>Y</AllowNav><AllowSearch>Y</AllowSearch>"
                + "<PlayerTemplate>" + PlayerId() + "</PlayerTemplate><MaximizedView>N</MaximizedView><CompactView>Y</CompactView><ThumbnailView>N</ThumbnailView>"
                + "<OutlineView>Y</OutlineView><LinksAndAttachments>Y</LinksAndAttachments><Loop>N</Loop></PlayerSettings><Slides>" + slides + "</Slides>"
                + "<Callouts><Callout slideId='" + id1 + "'><CalloutType>1</CalloutType><Color>FFCC00</Color><Content><![CDATA[<p>Look here</p>]]></Content>"
                + "<ExpandOn>1</ExpandOn><Pause>N</Pause><ResumeAfter>0</ResumeAfter></Callout></Callouts>"
                + "<Quizzes><Quiz slideId='" + id2 + "'><QuizType>2</QuizType><Question><![CDATA[Two and two?]]></Question><Image>" + Path.Combine(dir, "diagram.png") + "</Image><RandomAnswers>N</RandomAnswers>"
                + "<Answers><Answer>4</Answer></Answers><Choices><Choice>3</Choice><Choice>4</Choice></Choices><Explanation>Sums</Explanation></Quiz></Quizzes>"
                + "<Attachments><Attachment slideId='" + id3 + "'><Attach id='1'><AttachType>File</AttachType><DisplayName>Handout</DisplayName><Filename>"
                + Path.Combine(dir, "handout.txt") + "</Filename></Attach></Attachment><Attachment slideId='0'><Attach id='1'><AttachType>Link</AttachType>"
                + "<DisplayName>Site</DisplayName><Filename>http://example.com/notes</Filename></Attach></Attachment></Attachments><CustomTabs>"
                + "<Tab><id>999</id><TabOrder>999</TabOrder><TabTitle>dummy</TabTitle></Tab><Tab><id>1</id><TabOrder>1</TabOrder><TabTitle>Glossary</TabTitle></Tab>"
                + "<Tab><id>2</id><TabOrder>2</TabOrder><TabTitle>Credits</TabTitle></Tab></CustomTabs></coral:PublishPresentation>");
        }

        /// <summary>
        /// The first player element under the root of the copied players file gives the template id
        /// used in both settings files.
        /// </summary>
        private string PlayerId()
        {
            XmlDocument players = new XmlDocument();
            players.Load(appData + "/players/coral-players.xml");
            return players.DocumentElement.SelectSingleNode("player").Attributes["id"].Value;
        }

        /// <summary>
        /// Walks the slash-separated path from the root element, taking each step as a child name;
        /// a missing child is appended, so OutputOptions/FtpHost adds FtpHost under the existing
        /// OutputOptions. Where several children share a name the first is used, and only the last
        /// node's text is set.
        /// </summary>
        private static void Set(XmlDocument doc, string path, string value)
        {
            XmlNode node = doc.DocumentElement;
            foreach (string step in path.Split('/'))
                node = node.SelectSingleNode(step) ?? node.AppendChild(doc.CreateElement(step));
            node.InnerText = value;
        }

        /// <summary>
        /// Loads, changes and saves the whole file on each call, so PublishToFtp makes six such
        /// round trips.
        /// </summary>
        private void SetGlobal(string path, string value)
        {
            XmlDocument global = new XmlDocument();
            global.Load(appData + "/coral-settings.xml");
            Set(global, path, value);
            global.Save(appData + "/coral-settings.xml");
        }

        /// <summary>The publish settings' FTP output, to the local server's folder path.</summary>
        private void PublishToFtp(FtpServer ftp, string path)
        {
            // FTP output goes to the loopback server on its probed port with anonymous login; path
            // is relative to the server's anonymous root.
            SetGlobal("OutputOptions/Ftp", "Y");
            SetGlobal("OutputOptions/FtpHost", "127.0.0.1");
            SetGlobal("OutputOptions/FtpPort", ftp.Port.ToString());
            SetGlobal("OutputOptions/FtpUsername", "anonymous");
            SetGlobal("OutputOptions/FtpPassword", "user@example.com");
            SetGlobal("OutputOptions/FtpPath", path);
        }

        /// <summary>What Program.Main does for args[3] = className: Globals from the arguments, then the class.</summary>
        private object Start(string className, int slideId)
        {
            // Globals are static, so every value set here stays for later Start calls and later
            // tests.
            Globals.PPTFILEPATH = dir;
            Globals.PPTFILENAME = name + ".ppt";
            Globals.PPTJUPFILEFOLDER = coralFolder;
            Globals.SELECTEDSLIDEID = slideId;
            // className may carry a sub-namespace: Util.PreviewSlide names
            // TelbeTra.Util.PreviewSlide. GetConstructor with an empty type list finds only a
            // public parameterless constructor.
            Type type = typeof(Globals).Assembly.GetType("TelbeTra." + className);
            return type.GetConstructor(Type.EmptyTypes).Invoke(new object[0]);
        }

        /// <summary>
        /// Same five-digit naming as the converter's slide files, under data/swf of a published or
        /// preview folder.
        /// </summary>
        private static string Swf(string folder, int slideId)
        {
            return Path.Combine(folder, "data", "swf", "slide" + slideId.ToString("00000") + ".swf");
        }

        /// <summary>
        /// A built player has the HTML page, the player movie and the compiled player data.
        /// </summary>
        private void AssertPlayer(string folder)
        {
            Assert.True(File.Exists(Path.Combine(folder, "Player.html")), folder);
            Assert.True(File.Exists(Path.Combine(folder, "player", "Player.swf")));
            Assert.True(File.Exists(Path.Combine(folder, "data", "swf", "PlayerData.swf")));
        }

        /// <summary>
        /// The player's data as the compiler embeds it in PlayerData.swf (the compiler stand-in keeps its source there):
        /// the course's callout, quiz with its image, attachments (the file copied) and custom tabs; no compiler sources.
        /// </summary>
        private XmlDocument AssertCourseData(string folder)
        {
            // The SWF is read as text. Every XML = <tag>…</tag>; assignment in it, matched lazily
            // up to the closing tag of the same name and across lines, is pulled out, and all are
            // wrapped under one data root.
            string swf = File.ReadAllText(Path.Combine(folder, "data", "swf", "PlayerData.swf"));
            XmlDocument data = new XmlDocument();
            data.LoadXml("<data>" + string.Concat(Regex.Matches(swf, @"XML = (<(\w+)>.*?</\2>);", RegexOptions.Singleline).Cast<Match>().Select(m => m.Groups[1].Value)) + "</data>");
            XmlNode pres = data.SelectSingleNode("data/presentation");
            Assert.Equal(name, pres["title"].InnerText);
            Assert.Contains("Look here", pres.SelectSingleNode("slide[@id='" + SlideId(1) + "']/Callout/Content").InnerText);
            // The quiz image path is rewritten relative to data, as quiz/diagram.png.
            Assert.Equal("quiz/diagram.png", pres.SelectSingleNode("slide[@id='" + SlideId(2) + "']/Quiz[Question='Two and two?']/Image").InnerText);
            Assert.Equal("attachments/handout.txt", pres.SelectSingleNode("slide[@id='" + SlideId(3) + "']/Attachment/Attach/Filename").InnerText);
            // The slideId 0 link stays at presentation level with its URL unchanged.
            Assert.Equal("http://example.com/notes", pres.SelectSingleNode("Attachment[@slideId='0']/Attach/Filename").InnerText);
            Assert.Equal(new[] { "Glossary", "Credits" }, pres.SelectNodes("Tab/TabTitle").Cast<XmlNode>().Select(n => n.InnerText));
            Assert.Equal("diagram", File.ReadAllText(Path.Combine(folder, "data", "quiz", "diagram.png")));
            Assert.Equal("handout", File.ReadAllText(Path.Combine(folder, "data", "attachments", "handout.txt")));
            // No .mxml or .as sources may remain in the published swf folder.
            Assert.Empty(Directory.GetFiles(Path.Combine(folder, "data", "swf"), "*.mxml").Concat(Directory.GetFiles(Path.Combine(folder, "data", "swf"), "*.as")));
            return data;
        }

        [Fact]
        public void PreviewSlideBuildsThePlayerOfThatSlideInTheTempFolder()
        {
            Start("Util.PreviewSlide", SlideId(2));

            // Preview output goes to Coral/<name> under the system temp folder, not to the publish
            // location.
            string preview = Path.Combine(Path.GetTempPath(), "Coral", name);
            dialogs.AssertNoError();
            AssertPlayer(preview);
            Assert.True(File.Exists(Swf(preview, SlideId(2))));
            Assert.False(File.Exists(Swf(preview, SlideId(1))));
            // The job must leave Globals.PPTJUPFILEFOLDER as Start set it.
            Assert.Equal(coralFolder, Globals.PPTJUPFILEFOLDER);
        }

        [Fact]
        public void PreviewPresentationBuildsThePlayerOfAllSlides()
        {
            // The key is looked up through the language loader; the answer is registered before
            // Start so the watcher can give it while the job runs.
            dialogs.Answer("ReviewThenCopyPreviewPresentation", "No");
            PreviewPresentation preview = (PreviewPresentation)Start("Util.PreviewPresentation", SlideId(1));

            string folder = Path.Combine(Path.GetTempPath(), "Coral", name);
            dialogs.AssertNoError();
            // An empty strCallFunctionNext names no follow-up class; in the missing-attachment
            // test it names ManageAttachments instead.
            Assert.Equal("", preview.strCallFunctionNext);
            AssertPlayer(folder);
            for (int i = 1; i <= 3; i++)
                Assert.True(File.Exists(Swf(folder, SlideId(i))));
            AssertCourseData(folder);
        }

        [Fact]
        public void WizardSavesItsSettingsAndPublishesOnYes()
        {
            // The wizard is only constructed here. ShowDialog below blocks this thread while the
            // watcher runs the registered action on the wizard's UI thread.
            PublishWizard wizard = (PublishWizard)Start("PublishWizard", SlideId(1));
            AxShockwaveFlash flash = wizard.Controls.OfType<AxShockwaveFlash>().Single();
            string title = null;
            dialogs.OnShown(wizard, () =>
            {
                // The movie's calls set the publish title, change slide 2's entry, read the title
                // back and publish; slide 2's PublishSlide is then N in publish.xml.
                Flash(flash, "extSetSetting", "publish", "Title", "My course");
                Flash(flash, "extSetSlide", SlideId(2).ToString(), "Second", "N", "N");
                title = Flash(flash, "extGetSetting", "publish", "Title");
                Flash(flash, "extPublish");
            });
            // extPublish must end the dialog with Yes.
            Assert.Equal(DialogResult.Yes, wizard.ShowDialog());
            Assert.Equal("My course", title);
            Assert.Equal(output, wizard.publishLoc);
            wizard.Close();

            XmlDocument publish = new XmlDocument();
            publish.Load(Path.Combine(coralFolder, "publish.xml"));
            Assert.Equal("My course", publish.DocumentElement.SelectSingleNode("Title").InnerText);
            Assert.Equal("N", publish.SelectSingleNode("//Slide[@id='" + SlideId(2) + "']/PublishSlide").InnerText);

            // Publishing proper is a separate class, given the location the wizard chose; slide 2,
            // now unpublished, gets no swf.
            PublishTo publishTo = new PublishTo(wizard.publishLoc, false);
            dialogs.AssertNoError();
            string folder = Path.Combine(output, name);
            AssertPlayer(folder);
            Assert.True(File.Exists(Swf(folder, SlideId(1))));
            Assert.False(File.Exists(Swf(folder, SlideId(2))));
        }

        [Fact]
        public void PublishToWebMakesAZipAndSendsItToTheFtpServer()
        {
            using (FtpServer ftp = new FtpServer())
            {
                // Zip and FTP are both on, so the published folder is zipped and the zip uploaded.
                SetGlobal("OutputOptions/Zip", "Y");
                PublishToFtp(ftp, "pub");

                PublishToWeb web = (PublishToWeb)Start("Util.PublishToWeb", SlideId(1));

                dialogs.AssertNoError();
                Assert.Equal("", web.pt.strCallFunctionNext);
                AssertPlayer(Path.Combine(output, name));
                AssertCourseData(Path.Combine(output, name));
                string zip = Path.Combine(output, name + ".zip");
                using (ZipArchive archive = ZipFile.OpenRead(zip))
                    Assert.Contains(archive.Entries, e => e.FullName == name + "/Player.html");
                // The uploaded file must match the local zip byte for byte.
                Assert.Equal(File.ReadAllBytes(zip), File.ReadAllBytes(Path.Combine(ftp.Root, "pub", name + ".zip")));
            }
        }

        [Fact]
        public void PublishToLmsMakesAScormPackageAndUploadsItsFolder()
        {
            using (FtpServer ftp = new FtpServer())
            {
                // No zip here, so the course folder itself is uploaded under pub/lms/name.
                PublishToFtp(ftp, "pub/lms");

                PublishToLMS lms = (PublishToLMS)Start("Util.PublishToLMS", SlideId(1));

                dialogs.AssertNoError();
                string folder = Path.Combine(output, name);
                AssertPlayer(folder);
                // LMS settings reach the player data, with the passing score of 80 from
                // publish.xml.
                Assert.Equal("80", AssertCourseData(folder).SelectSingleNode("data/playerproperties/LmsSettings/PassingScore").InnerText);
                Assert.True(File.Exists(Path.Combine(folder, "index_lms.html")));
                // The pass status placeholder in the LMS script must have been filled in.
                Assert.DoesNotContain("%PASS_STATUS%", File.ReadAllText(Path.Combine(folder, "player", "lms_script.js")));

                XmlDocument manifest = new XmlDocument();
                manifest.Load(Path.Combine(folder, "imsmanifest.xml"));
                XmlNamespaceManager ns = new XmlNamespaceManager(manifest.NameTable);
                // The manifest's elements are in the IMS content packaging namespace, so the XPath
                // needs a prefix bound to it.
                ns.AddNamespace("m", "http://www.imsproject.org/xsd/imscp_rootv1p1p2");
                // The package identifier is the LmsSettings Identifier, which WriteSettings sets
                // to name.
                Assert.Equal(name, manifest.DocumentElement.GetAttribute("identifier"));
                // hrefs are relative to the package folder.
                List<string> files = manifest.SelectNodes("//m:resource/m:file/@href", ns).Cast<XmlNode>().Select(n => n.Value).ToList();
                Assert.Contains("index_lms.html", files);
                Assert.Contains("player/lms_script.js", files);
                Assert.Contains("data/swf/slide" + SlideId(2).ToString("00000") + ".swf", files);

                Assert.True(File.Exists(Path.Combine(ftp.Root, "pub", "lms", name, "imsmanifest.xml")));
                Assert.True(File.Exists(Path.Combine(ftp.Root, "pub", "lms", name, "player", "lms_script.js")));
            }

            // Zipped: the package's files at the zip's root
            SetGlobal("OutputOptions/Ftp", "N");
            SetGlobal("OutputOptions/Zip", "Y");
            // The first run left the output folder in place, and with PromptOverwrite Y that would
            // open the overwrite dialog.
            SetGlobal("OutputOptions/PromptOverwrite", "N");
            Start("Util.PublishToLMS", SlideId(1));
            dialogs.AssertNoError();
            // Unlike the web zip, the LMS zip has imsmanifest.xml at its root, with no course
            // folder.
            using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(output, name + ".zip")))
                Assert.Contains(archive.Entries, e => e.FullName == "imsmanifest.xml");
        }

        [Fact]
        public void AMissingAttachedFileLeadsToManageAttachments()
        {
            // Removing the handout leaves the slide 3 attachment pointing at a missing file.
            File.Delete(Path.Combine(dir, "handout.txt"));
            // Yes on that message hands over to attachment management instead of publishing.
            dialogs.Answer("AttachmentNotFoundOnPublish", "Yes");

            PublishToWeb web = (PublishToWeb)Start("Util.PublishToWeb", SlideId(1));
            Assert.Equal("ManageAttachments", web.pt.strCallFunctionNext);
            // The job stops before writing the course folder.
            Assert.False(Directory.Exists(Path.Combine(output, name)));

            // Program.Main's second dispatch.
            Form manage = (Form)Start(web.pt.strCallFunctionNext, SlideId(1));
            // The form hosts one Flash control, driven through Flash.
            AxShockwaveFlash flash = manage.Controls.OfType<AxShockwaveFlash>().Single();
            string count = null;
            dialogs.OnShown(manage, () =>
            {
                // The count covers both attachments: the slide 3 file and the presentation-level
                // link.
                count = Flash(flash, "extGetNumOfAttachments");
                Flash(flash, "extShowXButton");
                // extDoClose closes the form, so ShowDialog returns.
                Flash(flash, "extDoClose");
            });
            manage.ShowDialog();
            Assert.Equal("2", count);
        }

        [Fact]
        public void AnExistingOutputFolderBringsTheOverwriteChoice()
        {
            // An output folder named like the course already exists with a file in it, and
            // PromptOverwrite is Y from WriteSettings.
            string first = Path.Combine(output, name);
            Directory.CreateDirectory(first);
            File.WriteAllText(Path.Combine(first, "old.txt"), "old");
            string other = Path.Combine(dir, "other");
            // The overwrite dialog is answered by choosing another location, other, and pressing
            // OK.
            dialogs.OnShown<OverwriteDialog>(overwrite =>
            {
                overwrite.Controls.OfType<RadioButton>().Single(r => r.Name == "rdoSpecify").Checked = true;
                overwrite.Controls.OfType<TextBox>().Single().Text = other;
                overwrite.Controls.OfType<Button>().Single(b => b.Name == "btnOK").PerformClick();
            });

            Start("Util.PublishToWeb", SlideId(1));

            dialogs.AssertNoError();
            // The old folder keeps its content, and the player is built under other/name.
            Assert.True(File.Exists(Path.Combine(first, "old.txt")));
            AssertPlayer(Path.Combine(other, name));
        }

        /// <summary>Makes the movie's ExternalInterface call and returns the form's answer.</summary>
        private static string Flash(AxShockwaveFlash flash, string function, params string[] args)
        {
            // The request uses the ExternalInterface invoke format, each argument an escaped
            // string element. The answer is an XML fragment such as <string>2</string>; it is
            // wrapped in a root so it parses, and its inner text, 2, is returned.
            string request = "<invoke name=\"" + function + "\" returntype=\"xml\"><arguments>"
                + string.Concat(args.Select(a => "<string>" + System.Security.SecurityElement.Escape(a) + "</string>")) + "</arguments></invoke>";
            string answer = flash.RaiseFlashCall(request);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<a>" + answer + "</a>");
            return doc.DocumentElement.InnerText;
        }

        /// <summary>
        /// Answers the dialogs the jobs open, as the user would: message boxes by a part of their
        /// text, forms by their type. Any other message box is recorded (an error) and closed.
        /// </summary>
        private class Dialogs : IDisposable
        {
            /// <summary>
            /// Match and action pairs, tried in the order added; the first match handles a form.
            /// </summary>
            private readonly List<KeyValuePair<Func<Form, bool>, Action<Form>>> rules = new List<KeyValuePair<Func<Form, bool>, Action<Form>>>();
            /// <summary>
            /// Forms already acted on, so each is answered or closed once; only the watcher thread
            /// touches it.
            /// </summary>
            private readonly HashSet<Form> handled = new HashSet<Form>();
            /// <summary>
            /// Caption and text of message boxes that no rule matched.
            /// </summary>
            private readonly List<string> unexpected = new List<string>();
            /// <summary>
            /// Set by Dispose on the test thread and read by the watcher thread, hence volatile.
            /// </summary>
            private volatile bool stop;

            public Dialogs()
            {
                // A background thread, so it never keeps the process alive.
                new Thread(Watch) { IsBackground = true }.Start();
            }

            /// <summary>
            /// textPart is a message key: its localised text from Globals.LANGUAGELOADER must
            /// appear in the form's msgbox_text. The button is found by its text with &amp;
            /// mnemonics removed, so Yes matches &amp;Yes.
            /// </summary>
            public void Answer(string textPart, string button)
            {
                Add(f => Text(f) != null && Text(f).Contains(Globals.LANGUAGELOADER.GetMessageValue(textPart)),
                    f => f.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick());
            }

            /// <summary>
            /// Matches that form instance only, and the action runs on the form's UI thread without
            /// the form as argument.
            /// </summary>
            public void OnShown(Form form, Action action)
            {
                Add(f => f == form, f => action());
            }

            /// <summary>
            /// Matches any form of type T or of a subclass.
            /// </summary>
            public void OnShown<T>(Action<T> action) where T : Form
            {
                Add(f => f is T, f => action((T)f));
            }

            /// <summary>
            /// Fails with every unexpected message collected so far, one per line.
            /// </summary>
            public void AssertNoError()
            {
                lock (unexpected)
                    Assert.True(unexpected.Count == 0, string.Join("\n", unexpected));
            }

            private void Add(Func<Form, bool> match, Action<Form> action)
            {
                lock (rules)
                    rules.Add(new KeyValuePair<Func<Form, bool>, Action<Form>>(match, action));
            }

            /// <summary>
            /// Message boxes are recognised by a private instance field named msgbox_text on their
            /// own type; any other form gives null and is never recorded or closed.
            /// </summary>
            private static string Text(Form f)
            {
                FieldInfo field = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                return field == null ? null : (string)field.GetValue(f);
            }

            /// <summary>
            /// Every 200 ms it snapshots the open forms and skips hidden ones, ones without a
            /// window handle (which BeginInvoke needs) and ones already handled. A matching rule's
            /// action, or Close for an unmatched message box, is posted with BeginInvoke to the
            /// form's own thread, since this thread is not it.
            /// </summary>
            private void Watch()
            {
                while (true)
                {
                    Thread.Sleep(200);
                    if (stop) // the next test's dialogs are not this one's to answer
                        return;
                    Form[] forms;
                    // OpenForms may change while another thread opens or closes a form; the
                    // enumeration then throws and the round is skipped.
                    try { forms = System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray(); }
                    catch (InvalidOperationException) { continue; }
                    foreach (Form f in forms)
                    {
                        if (!f.Visible || !f.IsHandleCreated || handled.Contains(f))
                            continue;
                        KeyValuePair<Func<Form, bool>, Action<Form>> rule;
                        lock (rules)
                            rule = rules.FirstOrDefault(r => r.Key(f));
                        if (rule.Value != null)
                        {
                            handled.Add(f);
                            f.BeginInvoke(rule.Value, f);
                        }
                        else if (Text(f) != null)
                        {
                            handled.Add(f);
                            lock (unexpected)
                                unexpected.Add(f.Text + ": " + Text(f));
                            // Closing unmatched message boxes keeps a job from waiting on them,
                            // and AssertNoError reports them.
                            f.BeginInvoke((Action)(() => f.Close()));
                        }
                    }
                }
            }

            public void Dispose()
            {
                // Only asks the watcher to end; it returns after its next sleep.
                stop = true;
            }
        }

        /// <summary>A local FTP server (vsftpd) with anonymous uploads into pub/.</summary>
        private class FtpServer : IDisposable
        {
            /// <summary>
            /// The anonymous root; uploads appear under Root/pub.
            /// </summary>
            public readonly string Root;
            public readonly int Port;
            private readonly Process process;

            public FtpServer()
            {
                string home = TestEnvironment.NewTempDir("ftp");
                Root = Path.Combine(home, "root");
                Directory.CreateDirectory(Path.Combine(Root, "pub"));
                // Root becomes read-only and only pub writable, so anonymous clients can write
                // into pub and nothing above it.
                Process.Start("chmod", "555 \"" + Root + "\"").WaitForExit();
                Process.Start("chmod", "777 \"" + Path.Combine(Root, "pub") + "\"").WaitForExit();
                // Binding to port 0 lets the system pick a free loopback port, which is read and
                // released for vsftpd to take.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                string conf = Path.Combine(home, "vsftpd.conf");
                // vsftpd runs in the foreground as the current user, anonymous only, with uploads
                // and directory creation allowed and passive replies pointing at loopback.
                File.WriteAllText(conf, "listen=YES\nlisten_address=127.0.0.1\nlisten_port=" + Port + "\nbackground=NO\n"
                    + "run_as_launching_user=YES\nanonymous_enable=YES\nlocal_enable=NO\nwrite_enable=YES\nanon_upload_enable=YES\n"
                    + "anon_mkdir_write_enable=YES\nanon_root=" + Root + "\npasv_address=127.0.0.1\n");
                process = Process.Start(new ProcessStartInfo("vsftpd", conf) { UseShellExecute = false });
                // Polls for a connection every 100 ms for up to 50 tries, about 5 s; the
                // constructor returns either way.
                for (int i = 0; i < 50; i++)
                {
                    try { new TcpClient("127.0.0.1", Port).Close(); return; }
                    catch (SocketException) { Thread.Sleep(100); }
                }
            }

            public void Dispose()
            {
                // Ends the server started in the constructor.
                process.Kill();
            }
        }
    }
}
