/*
 * These tests start CoralPE's attachment, custom tab and Flash movie dialogs through DialogDriver,
 * which is built from a publish.xml fragment and starts a dialog for a command name and slide id.
 * Inside Run, the test plays the movie's part, calling the form's functions by name with Call. It
 * then checks what the dialog wrote back to publish.xml, the settings file or the saved
 * presentation. Because they belong to the "CoralPE dialogs" collection, these tests do not run in
 * parallel with other tests of that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using ShockwaveFlashObjects;
using Xunit;
using static Coral.Tests.DialogDriver;

namespace Coral.Tests
{
    /// <summary>Attachments, custom tabs and Flash movies, each dialog started as Program.Main starts it.</summary>
    [Collection("CoralPE dialogs")]
    public class AttachmentTests
    {
        /// <summary>
        /// Builds one Attach element by concatenation, without escaping, so the values passed must
        /// hold no XML special characters.
        /// </summary>
        private static string Attach(int id, string type, string name, string file)
        {
            return "<Attach id='" + id + "'><AttachType>" + type + "</AttachType><DisplayName>" + name + "</DisplayName><Filename>" + file + "</Filename></Attach>";
        }

        private static string[] Attaches(DialogDriver d)
        {
            // Flattens each Attach to "slideId id type name file", taking slideId from its parent
            // Attachment; an empty display name leaves two spaces, as in "0 2 File  " followed by
            // the path.
            return d.ReadPublishXml().SelectNodes("//Attachments/Attachment/Attach").Cast<XmlNode>().Select(a => a.ParentNode.Attributes["slideId"].Value + " "
                + a.Attributes["id"].Value + " " + a["AttachType"].InnerText + " " + a["DisplayName"].InnerText + " " + a["Filename"].InnerText).ToArray();
        }

        private static string Touch(DialogDriver d, string name)
        {
            // Creates a real file in the driver's folder, with its own name as content, so a
            // dialog checking the path finds it.
            string file = Path.Combine(d.Folder, name);
            File.WriteAllText(file, name);
            return file;
        }

        [Fact]
        public void LinkToSlide1AndFileToTheWholePresentation()
        {
            DialogDriver d = new DialogDriver("<Slides/><Attachments/>");
            string file = Touch(d, "notes.pdf");
            // Both dialogs start on slide 256; InsertLink reports mode 0 and InsertFile mode 1.
            Run(d.Start("InsertLink", 256), f =>
            {
                Assert.Equal(0.0, Call(f, "extGetMode"));
                Call(f, "extShowXButton");
                // extDoSave takes the target, display name, type and a flag. The link's padded
                // name is expected back trimmed as "Course notes", and the form hides after
                // saving.
                Call(f, "extDoSave", "http://example.com/notes", " Course notes ", "Link", true);
                Assert.False(f.Visible);
            });
            Run(d.Start("InsertFile", 256), f =>
            {
                Assert.Equal(1.0, Call(f, "extGetMode"));
                Call(f, "extShowXButton");
                // With the flag false, the file is expected under slideId 0, the whole
                // presentation, although the dialog was started on 256; the two attachments get
                // ids 1 and 2 in save order.
                Call(f, "extDoSave", file, "", "File", false);
            });

            Assert.Equal(new[] { "256 1 Link Course notes http://example.com/notes", "0 2 File  " + file }, Attaches(d));
        }

        /// <summary>ManageAttachments' check on Done, as the movie runs it: the edited rows, then the first validation.</summary>
        private static object Validate(Form f, params string[][] rows)
        {
            Call(f, "extResetValidation");
            foreach (string[] row in rows)
                Call(f, "extInputValidation", row.Cast<object>().ToArray());
            // Returns the number of the first error, which extGetErrorMsg takes, or 0 when there
            // is none.
            return Call(f, "extStartValidation1");
        }

        [Fact]
        public void ManageRenamesAndDeletesAndFlagsBlankMissingAndDuplicateEntries()
        {
            DialogDriver d = new DialogDriver("<Slides/>");
            string notes = Touch(d, "notes.pdf"), glossary = Touch(d, "glossary.pdf");
            // Three attachments: a link and an unnamed file on slide 256, and a named file on the
            // whole presentation (slideId 0).
            File.WriteAllText(d.PublishXml, "<coral:PublishPresentation xmlns:coral='urn:publish-schema'><Attachments><Attachment slideId='256'>"
                + Attach(1, "Link", "Course notes", "http://example.com/notes") + Attach(2, "File", "", notes) + "</Attachment><Attachment slideId='0'>"
                + Attach(3, "File", "Glossary", glossary) + "</Attachment></Attachments></coral:PublishPresentation>");
            string slide1 = "1. Slide 1";

            Run(d.Start("ManageAttachments", 0), f =>
            {
                Call(f, "extShowXButton");
                Assert.Equal(3.0, Call(f, "extGetNumOfAttachments"));
                Assert.Equal("Glossary", Call(f, "extGetAttachment", "0", "3"));
                // Slide names carry the slide's position; for example, slide 256 is "1. Slide 1".
                Assert.Equal(slide1, Call(f, "extGetSlideNames", "1"));

                // A target of only a space counts as blank and gives error 3.
                Assert.Equal(3.0, Validate(f, new[] { "256", "1", "Course notes", " ", "Link", "false", slide1 }));
                Assert.Equal("The link or file is required.", Call(f, "extGetErrorMsg", "3"));
                // A file path that does not exist gives error 1.
                Assert.Equal(1.0, Validate(f, new[] { "256", "2", "", Path.Combine(d.Folder, "gone.pdf"), "File", "false", slide1 }));
                Assert.Equal("The file cannot be found.", Call(f, "extGetErrorMsg", "1"));
                // Two rows with the same target on one slide pass the first validation but fail
                // the second with error 4, whose message names the target and the slide.
                Assert.Equal(0.0, Validate(f, new[] { "256", "1", "Course notes", "http://example.com/notes", "Link", "false", slide1 },
                    new[] { "256", "2", "Again", "http://example.com/notes", "Link", "false", slide1 }));
                Assert.Equal(4.0, Call(f, "extStartValidation2", false));
                Assert.Equal("http://example.com/notes is attached more than once to " + slide1 + ".", Call(f, "extGetErrorMsg", "4"));

                // Final edit: attachment 1 is renamed to "Lecture notes", 2 is deleted and 3 is
                // unchanged.
                Assert.Equal(0.0, Validate(f, new[] { "256", "1", "Lecture notes", "http://example.com/notes", "Link", "false", slide1 },
                    new[] { "256", "2", "", notes, "File", "true", slide1 }, new[] { "0", "3", "Glossary", glossary, "File", "false", "Whole Presentation" }));
                Assert.Equal(0.0, Call(f, "extStartValidation2", false));
                Assert.Equal(5.0, Call(f, "extStartDirtyValidation"));
                Assert.Equal(0.0, Call(f, "extSaveData"));
                Call(f, "extDoClose");
                Assert.False(f.Visible);
            });

            // The saved file lists the whole-presentation attachment before slide 256's, and the
            // deleted one is gone.
            Assert.Equal(new[] { "0 3 File Glossary " + glossary, "256 1 Link Lecture notes http://example.com/notes" }, Attaches(d));
        }

        /// <summary>Runs a custom tab dialog; the movie closes it with "cancel".</summary>
        private static void RunTabs(DialogDriver d, string dialog, Action<Form> script)
        {
            // Custom tab dialogs are started on slide 256 by this helper.
            Form form = d.Start(dialog, 256);
            Run(form, f =>
            {
                Call(f, "extShowXButton");
                script(f);
                Call(f, "cancel");
                Assert.False(f.Visible);
            });
            // The dialog's own CoralPE process ends here, and with it its hold on the settings files.
            form.GetType().GetMethod("CloseSettingsFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
        }

        /// <summary>The custom tab dialog's Save as the movie makes it: clear the list, add each tab, keep the colours.</summary>
        private static void SaveTabs(DialogDriver d, string dialog, params string[] titles)
        {
            RunTabs(d, dialog, f =>
            {
                Call(f, "clearTabsList");
                for (int i = 0; i < titles.Length; i++)
                    Call(f, "addCustomTab", i.ToString(), i.ToString(), titles[i], "hint", "#0000FF", "#FFFFFF", "#111111", "<p>" + titles[i] + "</p>");
                Call(f, "saveChanges", "#0000FF", "#FFFFFF", "#111111");
            });
        }

        private static string[] Tabs(DialogDriver d)
        {
            // Lists each tab as "id title", skipping any Tab whose id is 999.
            return d.ReadPublishXml().SelectNodes("//CustomTabs/Tab[id != '999']").Cast<XmlNode>().Select(t => t["id"].InnerText + " " + t["TabTitle"].InnerText).ToArray();
        }

        [Fact]
        public void CustomTabsInsertedThenEditedAndDeletedUpToFive()
        {
            // The fragment is empty, because both files are replaced below.
            DialogDriver d = new DialogDriver("");
            // The files the add-in creates from its templates.
            Assembly addin = typeof(DravaNo.Connect).Assembly;
            string settingsXml = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Coral", "coral-settings.xml");
            // File.Create overwrites the driver's publish.xml and any settings file left by an
            // earlier test.
            foreach (KeyValuePair<string, string> file in new Dictionary<string, string> { { "DravaNo.publish.xml", d.PublishXml }, { "DravaNo.coral-settings.xml", settingsXml } })
                using (Stream template = addin.GetManifestResourceStream(file.Key))
                using (Stream copy = File.Create(file.Value))
                    template.CopyTo(copy);

            SaveTabs(d, "InsertCustomTab", "Glossary", "Links");
            Assert.Equal(new[] { "0 Glossary", "1 Links" }, Tabs(d));
            XmlDocument settings = new XmlDocument();
            settings.Load(settingsXml);
            // The colours given to saveChanges are kept as the last used settings, which
            // ManageCustomTabs reads back.
            Assert.Equal(new[] { "#0000FF", "#FFFFFF", "#111111" }, new[] { "CustomTabColor1", "CustomTabColor2", "CustomTabFontColor" }
                .Select(name => settings.SelectSingleNode("//LastUsedSettings/" + name).InnerText));

            RunTabs(d, "ManageCustomTabs", f =>
            {
                // Numbers come back as doubles and flags as strings, so the Manage dialog answers
                // "false" to isInsertFunction and 2.0 for the two saved tabs.
                Assert.Equal("false", Call(f, "isInsertFunction"));
                Assert.Equal("#0000FF", Call(f, "getLastUsedColor1"));
                Assert.Equal(2.0, Call(f, "getTabCount"));
            });
            // Saving one tab over two leaves only that one, numbered from 0.
            SaveTabs(d, "ManageCustomTabs", "Glossary of terms");
            Assert.Equal(new[] { "0 Glossary of terms" }, Tabs(d));

            // The movie allows five tabs; a save clears all five before it adds the new list.
            SaveTabs(d, "ManageCustomTabs", "A", "B", "C", "D", "E");
            Assert.Equal(new[] { "0 A", "1 B", "2 C", "3 D", "4 E" }, Tabs(d));
            SaveTabs(d, "ManageCustomTabs", "F");
            Assert.Equal(new[] { "0 F" }, Tabs(d));
        }

        [Fact]
        public void FlashMovieGoesOnTheSelectedSlide()
        {
            DialogDriver d = new DialogDriver("");
            string movie = Touch(d, "intro.swf");
            // Started on slide 257: the movie path is put in the private txtMovie box, and
            // btnOK_Click is called with a null sender, as a click would call it.
            Run(d.Start("InsertFlashMovie", 257), f =>
            {
                ((TextBox)f.GetType().GetField("txtMovie", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f)).Text = movie;
                f.GetType().GetMethod("btnOK_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { null, EventArgs.Empty });
                Assert.Equal(DialogResult.OK, f.DialogResult);
            });

            // The driver's presentation is closed and the saved file is reopened in a new
            // PowerPoint application, so the check sees what was written to disk. Single fails
            // unless slide 257 holds exactly one OLE control, whose Flash Movie must be the path
            // given.
            d.Presentation.Close();
            Presentation saved = new ApplicationClass().Presentations.Open(d.PresentationFile);
            Shape shape = saved.Slides.FindBySlideID(257).Shapes.Cast<Shape>().Single(s => s.Type == MsoShapeType.msoOLEControlObject);
            Assert.Equal(movie, ((ShockwaveFlash)shape.OLEFormat.Object).Movie);
            saved.Close();
        }
    }
}
