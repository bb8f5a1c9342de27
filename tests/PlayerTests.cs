/*
 * Drives the player-template forms end to end, as a user would, and checks the players file and
 * image folders they leave behind. Each test resets the per-user players folder from the install
 * copy and builds a form by its class name through Start. Run then shows the form modally: the
 * movie delegate calls the form's ExternalInterface entry points through Call, while a User timer
 * answers each message box and file dialog in turn. After the form closes, the tests reload the
 * players XML and inspect files under PlayersFolder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using AxShockwaveFlashObjects;
using TelbeTra;
using TelbeTra.Base;
using Xunit;

namespace Coral.Tests
{
    /// <summary>Manage, edit, clone, import and export player templates.</summary>
    public class PlayerTests
    {
        /// <summary>
        /// Template ids as they appear in the installed players file; tests pass them as the form's
        /// template argument and look players up by them.
        /// </summary>
        private const string Standard = "6f1c2a8e-3b4d-4e5f-9a0b-1c2d3e4f5a6b";
        private const string Compact = "8d61e0a4-2c9f-4b13-a7e5-64f0b2d9c375";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from an unmodified copy
        /// of the installed players.
        /// </summary>
        public PlayerTests()
        {
            TestEnvironment.Init();
            // The add-in copies <Install Path>players to %APPDATA%\Coral\players when the user has none.
            if (Directory.Exists(PlayersFolder))
                Directory.Delete(PlayersFolder, true);
            // TestEnvironment.InstallDir is joined by plain concatenation, so it has to end with a
            // directory separator.
            CopyDirectory(TestEnvironment.InstallDir + "players", PlayersFolder);
        }

        private static string PlayersFolder
        {
            // Shared by the form under test and the assertions, so both read and write the same
            // players file.
            get { return Path.Combine(Environment.GetEnvironmentVariable("APPDATA"), "Coral", "players"); }
        }

        /// <summary>
        /// The banner path is the answer given to the file dialog that SelectBanner opens.
        /// </summary>
        [Fact]
        public void EditsUISettingsLanguageAndLabelsOfAPlayer()
        {
            string banner = Path.Combine(TestEnvironment.NewTempDir("banner"), "banner.png");
            new Bitmap(20, 10).Save(banner);

            Form form = Start("TemplateForm", Compact);
            // Runs once the form is shown; an assertion failure in here ends the dialog and is
            // rethrown by Run.
            List<string> messages = Run(form, delegate
            {
                Call(form, "extShowXButton");
                // GetUISettings answers with an ExternalInterface object whose nested properties
                // Property walks by id.
                XmlDocument ui = Value(Call(form, "GetUISettings"));
                Property(ui, "titleBar", "bgColor").InnerText = "#123456";
                // SelectBanner opens a file dialog; User fills in the banner path, and the call
                // answers with the chosen file name as a string value.
                Property(ui, "navPane", "imgFileName").InnerText = Value(Call(form, "SelectBanner")).InnerText;
                XmlDocument language = Value(Call(form, "GetLanguage"));
                Assert.Equal("en", Property(language, "code").InnerText);
                // GetComponents takes the language value as its argument and returns the label
                // table to edit.
                XmlDocument components = Value(Call(form, "GetComponents", language.OuterXml));
                // Picks the labels array entry whose labelCode is Next and edits its object in
                // place, so components.OuterXml carries the change into Save.
                XmlNode next = components.SelectSingleNode("//property[@id='labels']/array/property[object/property[@id='labelCode']/string='Next']/object");
                Assert.Equal("Button that goes to the next slide", next.SelectSingleNode("property[@id='labelDescription']/string").InnerText);
                next.SelectSingleNode("property[@id='text']/string").InnerText = "Forward";
                next.SelectSingleNode("property[@id='hide']").InnerXml = "<true/>";
                // Save takes name, UI settings, language, components and a final boolean, each as
                // ExternalInterface XML.
                Call(form, "Save", "<string>Coral Compact Blue</string>", ui.OuterXml, language.OuterXml, components.OuterXml, "<true/>");
            }, banner);

            // Any message box shown during the edit would appear here, so an empty list means no
            // error or prompt came up.
            Assert.Empty(messages);
            XmlNode player = LoadPlayers().SelectSingleNode("//player[@id='" + Compact + "']");
            Assert.Equal("Coral Compact Blue", player["name"].InnerText);
            Assert.Equal("#123456", player.SelectSingleNode("uisettings/titlebar/bgcolor").InnerText);
            Assert.Equal("banner.png", player.SelectSingleNode("uisettings/navpane/imgfilename").InnerText);
            // The selected banner is copied into the images folder under its own file name, and
            // the player's previous image is removed.
            Assert.True(File.Exists(Path.Combine(PlayersFolder, "images", "banner.png")));
            Assert.False(File.Exists(Path.Combine(PlayersFolder, "images", "coral-compact.png")));
            // custom="Y" marks edited labels, and each label is stored under its group and code
            // with a hide attribute.
            Assert.Equal("Y", player["labels"].GetAttribute("custom"));
            XmlElement label = (XmlElement)player.SelectSingleNode("labels/Navigation/Next");
            Assert.Equal("Forward", label.InnerText);
            Assert.Equal("true", label.GetAttribute("hide"));
            Assert.Equal("true", ((XmlElement)player.SelectSingleNode("labels/Tabs/Thumbnails")).GetAttribute("hide"));
            // The thumbnail is named by the player id; its size is checked in pixels.
            using (Image thumbnail = Image.FromFile(Path.Combine(PlayersFolder, "thumb", Compact + ".png")))
                Assert.Equal(new Size(575, 365), thumbnail.Size);
        }

        /// <summary>
        /// Saving a clone under the source's own name still gives a new player with a suffixed name
        /// and a fresh GUID.
        /// </summary>
        [Fact]
        public void ClonesAPlayerUnderANewIdAndAFreeName()
        {
            string banner = Path.Combine(TestEnvironment.NewTempDir("banner"), "clone.png");
            new Bitmap(20, 10).Save(banner);
            // Name lookups are case-insensitive: an upper-case form of an existing name counts as
            // in use, so the check answers false.
            Form form = Start("CloneExistingPlayer", Standard);
            List<string> messages = Run(form, delegate
            {
                Call(form, "extShowXButton");
                string name = Value(Call(form, "GetName")).InnerText;
                Assert.Equal("<false/>", Call(form, "CheckIfNotInUse", "<string>CORAL STANDARD</string>"));
                XmlDocument ui = Value(Call(form, "GetUISettings"));
                Property(ui, "navPane", "imgFileName").InnerText = Value(Call(form, "SelectBanner")).InnerText;
                string language = Call(form, "GetLanguage");
                // The name passed is the source's own name, and the assertions below expect "Coral
                // Standard (2)".
                Call(form, "Save", "<string>" + name + "</string>", ui.OuterXml, language, Call(form, "GetComponents", language), "<true/>");
            }, banner);

            Assert.Empty(messages);
            XmlNodeList players = LoadPlayers().SelectNodes("//player");
            // The clone is appended after the two installed players, so it is the third player
            // element.
            Assert.Equal(3, players.Count);
            XmlElement clone = (XmlElement)players[2];
            Assert.NotEqual(Standard, clone.GetAttribute("id"));
            Assert.True(Guid.TryParse(clone.GetAttribute("id"), out Guid id));
            Assert.Equal("Coral Standard (2)", clone["name"].InnerText);
            Assert.Equal("Coral Standard", players[0]["name"].InnerText);
            Assert.True(File.Exists(Path.Combine(PlayersFolder, "thumb", id + ".png")));
            Assert.Equal("clone.png", clone.SelectSingleNode("uisettings/navpane/imgfilename").InnerText);

            // The source keeps its image, so it still edits and clones.
            Assert.True(File.Exists(Path.Combine(PlayersFolder, "images", "coral-standard.png")));
            // Re-saving the source unchanged, both through the editor and the clone form, must
            // raise no message box.
            foreach (string className in new[] { "TemplateForm", "CloneExistingPlayer" })
            {
                form = Start(className, Standard);
                Assert.Empty(Run(form, delegate
                {
                    Call(form, "extShowXButton");
                    string language = Call(form, "GetLanguage");
                    Call(form, "Save", Call(form, "GetName"), Call(form, "GetUISettings"), language, Call(form, "GetComponents", language), "<true/>");
                }));
            }

            // A new image under the name of the player's own image, and a name with an apostrophe
            string update = Path.Combine(TestEnvironment.NewTempDir("banner"), "coral-standard.png");
            // 30 pixels wide against the 20 of the earlier banners, so the width tells which file
            // ended up stored.
            new Bitmap(30, 10).Save(update);
            form = Start("TemplateForm", Standard);
            Assert.Empty(Run(form, delegate
            {
                Call(form, "extShowXButton");
                XmlDocument ui = Value(Call(form, "GetUISettings"));
                Property(ui, "navPane", "imgFileName").InnerText = Value(Call(form, "SelectBanner")).InnerText;
                string language = Call(form, "GetLanguage");
                Call(form, "Save", "<string>Coral's Standard</string>", ui.OuterXml, language, Call(form, "GetComponents", language), "<true/>");
            }, update));
            // Whatever name the player records, the file behind it has to be the new 30-pixel
            // image.
            string image = LoadPlayers().SelectSingleNode("//player[@id='" + Standard + "']/uisettings/navpane/imgfilename").InnerText;
            using (Image stored = Image.FromFile(Path.Combine(PlayersFolder, "images", image)))
                Assert.Equal(30, stored.Width);
            form = Start("TemplateForm", Compact);
            string free = null;
            Assert.Empty(Run(form, delegate
            {
                Call(form, "extShowXButton");
                // The saved name contains an apostrophe; checking a lower-case form of it must
                // still find it in use, answering false.
                free = Call(form, "CheckIfNotInUse", "<string>coral's standard</string>");
                Call(form, "Cancel", "<true/>");
            }));
            Assert.Equal("<false/>", free);
        }

        [Fact]
        public void ExportsPlayersToAZipAndImportsThemBack()
        {
            string work = TestEnvironment.NewTempDir("players-export");
            string zip = Path.Combine(work, "players.zip");
            // "null" as template id, since managing all players concerns no single template.
            Form manage = Start("ManagePlayers", "null");
            List<string> messages = Run(manage, delegate
            {
                Call(manage, "extShowXButton");
                // Export takes a comma-separated list of ids; the zip path answers its save dialog
                // and "OK" closes the result message.
                Call(manage, "export", "<string>" + Standard + "," + Compact + "</string>");
                Call(manage, "close");
            }, zip, "OK");
            Assert.Equal(new[] { Globals.LANGUAGELOADER.GetMessageValue("ExportTemplateSuccessful") }, messages);
            // The archive holds a players folder with the XML, the images and the thumbnails.
            ZipFile.ExtractToDirectory(zip, work);
            string exported = Path.Combine(work, "players", "coral-players.xml");
            Assert.Equal(2, LoadXml(exported).SelectNodes("//player").Count);
            Assert.True(File.Exists(Path.Combine(work, "players", "images", "coral-compact.png")));

            // Standard comes back under its own id; Compact under a new id with a new image, so only its name clashes.
            string newId = Guid.NewGuid().ToString();
            // Doc stays in memory and is edited again for the later cases, with compact still
            // pointing into it.
            XmlDocument doc = LoadXml(exported);
            XmlElement compact = (XmlElement)doc.SelectSingleNode("//player[@id='" + Compact + "']");
            compact.SetAttribute("id", newId);
            compact.SelectSingleNode("uisettings/navpane/imgfilename").InnerText = "imported.png";
            doc.Save(exported);
            // The import looks for each thumbnail under the player's id, so the file follows the
            // changed id.
            File.Move(Path.Combine(work, "players", "thumb", Compact + ".png"), Path.Combine(work, "players", "thumb", newId + ".png"));
            File.Copy(Path.Combine(work, "players", "images", "coral-compact.png"), Path.Combine(work, "players", "images", "imported.png"));

            // Answers in order: the file to import, "Yes" to the matching-id prompt, "No" to the
            // matching-name prompt, "OK" to the success message.
            Form import = Start("ImportTemplate", "null");
            messages = Run(import, null, exported, "Yes", "No", "OK");
            Assert.Equal(DialogResult.OK, import.DialogResult);
            // Message fills the same templates the form shows, so the expected texts follow the
            // language file.
            Assert.Equal(new[] { Message("SameGUIDFound", "Coral Standard", "Coral Standard"), Message("SameNameFound", "Coral Compact"), Message("ImportTemplateSuccessful") }, messages);
            XmlDocument players = LoadPlayers();
            Assert.Equal(3, players.SelectNodes("//player").Count);
            // After "No" to the name prompt, the imported player gets the name with " (1)" added.
            Assert.Equal("Coral Compact (1)", players.SelectSingleNode("//player[@id='" + newId + "']/name").InnerText);
            Assert.True(File.Exists(Path.Combine(PlayersFolder, "images", "imported.png")));
            Assert.True(File.Exists(Path.Combine(PlayersFolder, "thumb", newId + ".png")));

            // A file the schema rejects changes nothing.
            string valid = File.ReadAllText(exported);
            string before = File.ReadAllText(Path.Combine(PlayersFolder, "coral-players.xml"));
            // Dropping the name element makes the file fail the import's schema check.
            File.WriteAllText(exported, valid.Replace("<name>Coral Standard</name>", ""));
            import = Start("ImportTemplate", "null");
            // Only the "OK" for the not-valid message is needed; the import then closes with
            // Cancel.
            messages = Run(import, null, exported, "OK");
            Assert.Equal(DialogResult.Cancel, import.DialogResult);
            Assert.Equal(new[] { Message("ImportTemplateNotValid") }, messages);
            Assert.Equal(before, File.ReadAllText(Path.Combine(PlayersFolder, "coral-players.xml")));

            // An image outside the images folder stops the copy after the merge: the players file comes back from its backup.
            doc.DocumentElement.RemoveChild(doc.SelectSingleNode("//player[@id='" + Standard + "']"));
            // A new id avoids the matching-id prompt, and the new name avoids the matching-name
            // prompt, so only the image name can fail.
            string outsideId = Guid.NewGuid().ToString();
            compact.SetAttribute("id", outsideId);
            compact["name"].InnerText = "Coral Outside";
            // A relative name reaching up out of images into the players folder.
            compact.SelectSingleNode("uisettings/navpane/imgfilename").InnerText = "../coral-players.xml";
            doc.Save(exported);
            // A thumbnail for the new id, so the thumbnail is in place and the image name is what
            // fails.
            File.Copy(Path.Combine(work, "players", "thumb", newId + ".png"), Path.Combine(work, "players", "thumb", outsideId + ".png"));
            import = Start("ImportTemplate", "null");
            messages = Run(import, null, exported, "OK");
            Assert.Equal(DialogResult.Cancel, import.DialogResult);
            // Formatting the template with "|" and splitting there gives the text before the
            // placeholder; for a template "Logged at {0}." the prefix is "Logged at ".
            string logged = Message("UnexpectedErrorLogged", "|").Split('|')[0];
            // The rest of the message, less the trailing period, is the log file path, and the log
            // has to name the image error.
            Assert.Contains("Invalid image file name", File.ReadAllText(messages.Single().Substring(logged.Length).TrimEnd('.')));
            Assert.Equal(before, File.ReadAllText(Path.Combine(PlayersFolder, "coral-players.xml")));
        }

        /// <summary>
        /// The count of 2 confirms both installed players are listed before the delete.
        /// </summary>
        [Fact]
        public void DeletesAPlayerAndItsThumbnail()
        {
            Form form = Start("ManagePlayers", "null");
            List<string> messages = Run(form, delegate
            {
                Call(form, "extShowXButton");
                Assert.Equal("<number>2</number>", Call(form, "getPlayerCount"));
                // deletePlayer only marks the id; deleteAndClose applies the deletion and closes
                // the form.
                Call(form, "deletePlayer", "<string>" + Compact + "</string>");
                Call(form, "deleteAndClose");
            });

            Assert.Empty(messages);
            XmlNodeList players = LoadPlayers().SelectNodes("//player");
            // Single throws unless exactly one player remains.
            Assert.Equal(Standard, ((XmlElement)players.Cast<XmlNode>().Single()).GetAttribute("id"));
            Assert.False(File.Exists(Path.Combine(PlayersFolder, "thumb", Compact + ".png")));
            Assert.True(File.Exists(Path.Combine(PlayersFolder, "thumb", Standard + ".png")));
        }

        /// <summary>What Program.Main does for args[3] after the licence check: Globals from the arguments, then the class.</summary>
        private static Form Start(string className, string templateId)
        {
            // Positions follow the argument order Start reads; "null" strings stand for the
            // presentation paths, which these forms do not use.
            string[] args = { "null", "null", "null", className, "0", "0", templateId };
            Globals.PPTFILEPATH = args[0];
            Globals.PPTFILENAME = args[1];
            Globals.PPTJUPFILEFOLDER = args[2];
            Globals.SELECTEDSLIDEID = int.Parse(args[5]);
            Globals.TEMPLATEID = args[6];
            // The form class is looked up by name in the assembly that holds Globals, within the
            // TelbeTra namespace.
            Type type = typeof(Globals).Assembly.GetType("TelbeTra." + args[3]);
            // Each form needs a public parameterless constructor; it reads the Globals set above.
            return (Form)type.GetConstructor(Type.EmptyTypes).Invoke(new object[0]);
        }

        /// <summary>
        /// Shows the form as Program.Main does; the movie (if any) plays once it is shown, and the user gives the
        /// answers in order (then OK or the first button). Returns the texts of the message boxes shown.
        /// </summary>
        private static List<string> Run(Form form, Action movie, params string[] answers)
        {
            // Captured rather than thrown inside the Shown handler, because an exception there
            // would escape through the dialog's message loop.
            Exception failure = null;
            // With no movie, the form runs on its own and User only answers the dialogs it opens.
            if (movie != null)
                form.Shown += delegate
                {
                    try { movie(); }
                    catch (Exception e) { failure = e; form.Dispose(); }
                };
            // User starts its timer before ShowDialog so dialogs opened while the form loads are
            // answered too.
            using (User user = new User(answers))
            {
                // Blocks until the form closes itself, or until the movie fails and disposes it.
                form.ShowDialog();
                // Program.Main's process ends here, which releases the files the form still holds.
                for (Type type = form.GetType(); type != null; type = type.BaseType)
                    foreach (FieldInfo field in type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                        if (field.FieldType == typeof(List<FileStream>))
                            ((List<FileStream>)field.GetValue(form)).ForEach(stream => stream.Close());
                // Checked only after the open streams are closed, so the next test can delete the
                // players folder.
                if (failure != null)
                    throw new Exception("The movie's calls failed", failure);
                return user.Messages;
            }
        }

        /// <summary>
        /// Fills a language-file message template with values by string.Format.
        /// </summary>
        private static string Message(string key, params object[] values)
        {
            return string.Format(Globals.LANGUAGELOADER.GetMessageValue(key), values);
        }

        /// <summary>An ExternalInterface call of the movie; the arguments and the answer are ExternalInterface XML.</summary>
        private static string Call(Form form, string name, params string[] arguments)
        {
            // The first Flash control found, searching the form's controls depth-first.
            AxShockwaveFlash flash = Controls(form).OfType<AxShockwaveFlash>().First();
            // A default host answer of "<false/>" is installed only when none is set, so a call
            // that reaches the host still gets a reply.
            if (flash.CallFunctionHandler == null)
                flash.CallFunctionHandler = request => "<false/>";
            return flash.RaiseFlashCall("<invoke name=\"" + name + "\" returntype=\"xml\"><arguments>" + string.Concat(arguments) + "</arguments></invoke>");
        }

        /// <summary>
        /// Pre-order: each control comes before its own children, recursively.
        /// </summary>
        private static IEnumerable<Control> Controls(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                yield return control;
                foreach (Control child in Controls(control))
                    yield return child;
            }
        }

        /// <summary>
        /// Parses one ExternalInterface value such as &lt;string&gt;x&lt;/string&gt; or
        /// &lt;object&gt;…&lt;/object&gt;.
        /// </summary>
        private static XmlDocument Value(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        private static XmlNode Property(XmlDocument value, params string[] path)
        {
            XmlNode node = value.DocumentElement;
            foreach (string id in path)
                node = node.SelectSingleNode("property[@id='" + id + "']/*");
            return node;
        }

        private static XmlDocument LoadPlayers()
        {
            return LoadXml(Path.Combine(PlayersFolder, "coral-players.xml"));
        }

        private static XmlDocument LoadXml(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            return doc;
        }

        /// <summary>
        /// Copies files, then recurses into each subfolder; File.Copy throws if a target file
        /// already exists.
        /// </summary>
        private static void CopyDirectory(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                CopyDirectory(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        /// <summary>The user: answers the message boxes (button text) and file dialogs (file name) in the order they open.</summary>
        private sealed class User : IDisposable
        {
            /// <summary>
            /// Answers are used in the order dialogs appear; once empty, message boxes get "OK".
            /// </summary>
            private readonly Queue<string> answers;
            /// <summary>
            /// A Windows Forms timer ticks on the UI thread through the modal loops of ShowDialog
            /// and dialogs, so it can reach the open forms.
            /// </summary>
            private readonly Timer timer = new Timer { Interval = 200 };
            /// <summary>
            /// Texts of the message boxes answered, in the order they appeared.
            /// </summary>
            public readonly List<string> Messages = new List<string>();

            public User(params string[] answers)
            {
                this.answers = new Queue<string>(answers);
                // Each tick answers at most one dialog; a tick with no dialog open uses no answer.
                timer.Tick += delegate { Answer(); };
                timer.Start();
            }

            private void Answer()
            {
                // The most recently opened matching form is the one in front, so a dialog opened
                // from another dialog is answered first.
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == "MessageBoxForm" || f.GetType().Name == "DialogForm");
                if (dialog == null)
                    return;
                // Taken before the dialog type is checked, so message boxes and file dialogs draw
                // from the same queue.
                string answer = answers.Count > 0 ? answers.Dequeue() : "OK";
                List<Button> buttons = dialog.Controls.OfType<Button>().ToList();
                if (dialog.GetType().Name == "MessageBoxForm")
                {
                    // The text is read from a private field; the button with the answer's text is
                    // clicked, else the first button.
                    Messages.Add((string)dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog));
                    (buttons.FirstOrDefault(b => b.Text == answer) ?? buttons.First()).PerformClick();
                }
                else
                {
                    // The editable drop-down is the file name box; the answer is a full path.
                    dialog.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = answer;
                    // Open or Save, whichever the dialog shows, confirms the file name.
                    buttons.First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
                }
            }

            /// <summary>
            /// Stops the ticks so no later form gets answered by this user.
            /// </summary>
            public void Dispose()
            {
                timer.Dispose();
            }
        }
    }
}
