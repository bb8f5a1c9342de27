/*
 * Drives PptConverter end to end on presentations built through the PowerPoint interop. Each test
 * makes slides, shapes, effects and side files, converts them, and checks the MXML, SWF, notes and
 * presentation.xml left in the converter's temp output folder. The constructor writes global
 * timing settings before every test. NewPresentation saves the deck and its companion folder into
 * the test's directory. Convert runs the conversion and fails the test with the converter's
 * exception when it reports failure. Mxml reads one slide's generated source by its slide ID, and
 * the last test points the converter at an install folder whose compiler script always fails.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using ppt2swf;
using ppt2swf.utils;
using Xunit;

namespace Coral.Tests
{
    /// <summary>
    /// ppt2swf: a presentation made in the Office stand-in, converted as CoralPE's preview and publish do.
    /// </summary>
    [Collection("CoralPE dialogs")]
    public class Ppt2SwfTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test calls NewTempDir anew; all its
        /// presentations, companion folders and outputs go under this directory.
        /// </summary>
        private readonly string dir = TestEnvironment.NewTempDir("ppt2swf");

        /// <summary>
        /// Runs before every test: after TestEnvironment.Init it writes the global settings file
        /// under APPDATA's Coral folder, replacing any earlier one. TimingBtwAnimations of 1 is the
        /// one-second default click timing that the timing test's last pause adds; SlideDuration is
        /// set to 5 and AudioBitRate to 64.
        /// </summary>
        public Ppt2SwfTests()
        {
            TestEnvironment.Init();
            string settings = Environment.GetEnvironmentVariable("APPDATA") + "/Coral";
            Directory.CreateDirectory(settings);
            File.WriteAllText(settings + "/coral-settings.xml", "<coral:Global xmlns:coral=\"urn:coral-settings-schema\"><FlashCompSettings>"
                + "<TimingBtwAnimations>1</TimingBtwAnimations><SlideDuration>5</SlideDuration><AudioBitRate>64</AudioBitRate></FlashCompSettings></coral:Global>");
        }

        /// <summary>
        /// Slides are appended in the order given, so layouts[0] becomes slide 1, and calling it
        /// with no layouts gives an empty, saved deck. The deck is saved as course.ppt beside
        /// course_coral_files, the folder Convert later hands to the converter; the narration
        /// subfolder is where the first test writes its mp3 by slide ID.
        /// </summary>
        private Presentation NewPresentation(params PpSlideLayout[] layouts)
        {
            Presentation pres = new ApplicationClass().Presentations.Add();
            foreach (PpSlideLayout layout in layouts)
                pres.Slides.Add(pres.Slides.Count + 1, layout);
            pres.SaveAs(Path.Combine(dir, "course.ppt"));
            Directory.CreateDirectory(Path.Combine(dir, "course_coral_files", "narration"));
            return pres;
        }

        /// <summary>
        /// The coral folder is passed with a trailing separator and the output root is dir/out;
        /// installDir falls back to the test environment's install folder. CleanupFiles is set
        /// false before converting, and the assertions afterwards read from getTempOutputDir. When
        /// convertSlides returns false, the message carries the exception's text and, for a
        /// ConversionException, its Params joined by spaces.
        /// </summary>
        private PptConverter Convert(Presentation pres, PptConverter.ConvertSettings setting, string installDir = null)
        {
            PptConverter converter = new PptConverter(pres, Path.Combine(dir, "course_coral_files") + Path.DirectorySeparatorChar,
                Path.Combine(dir, "out"), installDir ?? TestEnvironment.InstallDir, "en");
            converter.CleanupFiles = false;
            Assert.True(converter.convertSlides(setting), "" + converter.getException() + string.Join(" ", (converter.getException() as ConversionException)?.Params ?? new string[0]));
            return converter;
        }

        /// <summary>
        /// Generated sources are named by slide ID padded to five digits, so ID 256 gives
        /// slide00256.mxml, and longer IDs keep all their digits. The file is read from data/swf
        /// under the temp output folder, so this is only called after convertSlides.
        /// </summary>
        private static string Mxml(PptConverter converter, Slide slide)
        {
            return File.ReadAllText(Path.Combine(converter.getTempOutputDir(), "data", "swf", "slide" + slide.SlideID.ToString("00000") + ".mxml"));
        }

        [Fact]
        public void ConvertsSlidesEffectsNotesAndNarration()
        {
            // Three slides: a title slide with its title set, a blank one with a faded-in
            // two-paragraph text box, and a blank one carrying a picture, speaker notes, a Flash
            // object and narration.
            Presentation pres = NewPresentation(PpSlideLayout.ppLayoutTitle, PpSlideLayout.ppLayoutBlank, PpSlideLayout.ppLayoutBlank);
            pres.Slides[1].Shapes.Title.TextFrame.TextRange.Text = "Welcome";
            Shape box = pres.Slides[2].Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, 50, 100, 400, 100);
            // The carriage return splits the text into two paragraphs, the second of which is
            // checked below as its own container.
            box.TextFrame.TextRange.Text = "First point\rSecond point";
            pres.Slides[2].TimeLine.MainSequence.AddEffect(box, MsoAnimEffect.msoAnimEffectFade);
            string png = Path.Combine(dir, "picture.png");
            // A 20 by 10 bitmap saved as a real PNG file for AddPicture to insert.
            using (Bitmap bitmap = new Bitmap(20, 10)) bitmap.Save(png);
            pres.Slides[3].Shapes.AddPicture(png, MsoTriState.msoFalse, MsoTriState.msoTrue, 10, 10, 200, 100);
            // Placeholder 2 of the notes page is the notes body; its text must reach both
            // slide-notes.html and presentation.xml.
            pres.Slides[3].NotesPage.Shapes.Placeholders[2].TextFrame.TextRange.Text = "Remember the picture";
            // a Flash video, which the player plays with its own play and pause buttons
            File.WriteAllText(Path.Combine(dir, "clip.flv"), "FLV");
            ((ShockwaveFlashObjects.ShockwaveFlash)pres.Slides[3].Shapes.AddOLEObject(250, 10, 200, 150, "ShockwaveFlash.ShockwaveFlash").OLEFormat.Object).Movie = Path.Combine(dir, "clip.flv");
            // narration: a few silent MPEG-1 layer III frames (128 kbit/s, 44.1 kHz)
            byte[] frames = new byte[417 * 8];
            // Eight 417-byte frames: only each frame's first four bytes are written, and the rest
            // stay zero.
            for (int i = 0; i < frames.Length; i += 417) { frames[i] = 0xFF; frames[i + 1] = 0xFB; frames[i + 2] = 0x90; frames[i + 3] = 0x64; }
            // The narration is found by name alone: slide, the five-digit slide ID and .mp3,
            // inside the narration folder.
            File.WriteAllBytes(Path.Combine(dir, "course_coral_files", "narration", "slide" + pres.Slides[3].SlideID.ToString("00000") + ".mp3"), frames);

            PptConverter converter = Convert(pres, PptConverter.ConvertSettings.CONVERT_ALL);

            string swfDir = Path.Combine(converter.getTempOutputDir(), "data", "swf");
            foreach (Slide slide in pres.Slides)
            {
                string mxml = Mxml(converter, slide);
                // LoadXml throws on malformed markup, so the test fails if any slide's MXML is not
                // well-formed XML.
                new XmlDocument().LoadXml(mxml);
                // Every @Embed source, taken relative to the swf folder, must exist on disk.
                foreach (Match embed in Regex.Matches(mxml, "@Embed\\(source='([^']*)'\\)"))
                    Assert.True(File.Exists(Path.Combine(swfDir, embed.Groups[1].Value)), embed.Value);
                // Every effect target written as {id} must name an element carrying that id in the
                // same file.
                foreach (Match target in Regex.Matches(mxml, "target=\"\\{(\\w+)\\}\""))
                    Assert.Contains("id=\"" + target.Groups[1].Value + "\"", mxml);
                // Each compiled slide must begin with FWS, the signature of an uncompressed SWF.
                Assert.Equal("FWS", new string(File.ReadAllBytes(Path.Combine(swfDir, "slide" + slide.SlideID.ToString("00000") + ".swf"))
                    .Take(3).Select(b => (char)b).ToArray()));
            }
            Assert.Contains("Welcome", Mxml(converter, pres.Slides[1]));
            // the faded-in text box waits hidden for its effect
            string id = Regex.Match(Mxml(converter, pres.Slides[2]), "<mx:Fade target=\"\\{(\\w+)\\}\"").Groups[1].Value;
            // The element may carry visible before or after its id, so the pattern accepts both
            // orders.
            Assert.Matches("id=\"" + id + "\"[^>]*visible=\"false\"|visible=\"false\"[^>]*id=\"" + id + "\"", Mxml(converter, pres.Slides[2]));
            // The second paragraph's container gets the box id plus _p2, and its first Text
            // element holds only the word Second with its trailing space.
            Assert.Matches("id=\"" + id + "_p2\"[^>]*>\\s*<mx:Text [^>]*text=\"Second \"", Mxml(converter, pres.Slides[2]));
            // Eight layer III frames at 44.1 kHz last 8 × 1152 / 44100 ≈ 0.209 s, so the duration
            // is matched as 2 followed by two digits. The mp3 is embedded through a path three
            // folders above the swf folder and played on mainCanvas.
            Assert.Matches("<jv:CustomSound duration=\"2\\d\\d[.\\d]*\" source=\"@Embed\\(source='../../../snd_slide_\\d+_shape_\\d+.mp3'\\)\" target=\"\\{mainCanvas\\}\"", Mxml(converter, pres.Slides[3]));
            // FontLoader.swf must sit in the swf folder beside the per-slide files.
            Assert.True(File.Exists(Path.Combine(swfDir, "FontLoader.swf")));
            Assert.Contains("Remember the picture", File.ReadAllText(Path.Combine(swfDir, "slide-notes.html")));

            XmlDocument presentation = new XmlDocument();
            presentation.Load(Path.Combine(converter.getTempOutputDir(), "data", "presentation.xml"));
            // Titles follow slide position, not title text: slide 1 is titled Slide 1 although its
            // title reads Welcome.
            Assert.Equal(new[] { "Slide 1", "Slide 2", "Slide 3" }, presentation.SelectNodes("/presentation/slide/@title").Cast<XmlNode>().Select(n => n.Value));
            // A slide's id attribute is its SlideID, not its index.
            Assert.Equal(pres.Slides[3].SlideID.ToString(), presentation.SelectSingleNode("/presentation/slide[3]/@id").Value);
            Assert.Contains("Remember the picture", presentation.SelectSingleNode("/presentation/slide[3]/notes").InnerText);
            // The output folder is dir/out plus the presentation's file name without its
            // extension.
            Assert.Equal(Path.Combine(dir, "out", "course"), converter.getOutputDir());
            pres.Close();
        }

        [Fact]
        public void MapsEffectsAndTakesClickTimingsFromTheTimingTag()
        {
            Presentation pres = NewPresentation(PpSlideLayout.ppLayoutBlank);
            Slide slide = pres.Slides[1];
            Shape first = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, 10, 10, 100, 50);
            Shape second = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeOval, 200, 10, 100, 50);
            // Wipe on the rectangle, then Appear on the oval, each a separate click in the main
            // sequence.
            slide.TimeLine.MainSequence.AddEffect(first, MsoAnimEffect.msoAnimEffectWipe);
            slide.TimeLine.MainSequence.AddEffect(second, MsoAnimEffect.msoAnimEffectAppear);
            slide.Tags.Add("TIMING", "|2.5|4");

            PptConverter converter = Convert(pres, PptConverter.ConvertSettings.CONVERT_ALL);

            string mxml = Mxml(converter, slide);
            // Shape ids in the MXML follow slide_<number>_<word>_shape_<shape Id>, and Wipe keeps
            // its own effect class with showTarget set.
            Assert.Matches("<jv:Wipe target=\"\\{slide_\\d+_\\w+_shape_" + first.Id + "\\}\" showTarget=\"true\"", mxml);
            // Appear becomes a 10 ms Pause on the oval whose effectStart sets it visible.
            Assert.Matches("<mx:Pause target=\"\\{slide_\\d+_\\w+_shape_" + second.Id + "\\}\" duration=\"10\" effectStart=\"\\w+.visible=true\"", mxml);
            // the first click 2.5 s in, the next one 4 s later, the end a default click timing (1 s) after that
            Assert.Matches("<mx:Pause duration=\"2500\" />\\s*<jv:Wipe", mxml);
            // The pauses hold offsets in milliseconds from the slide's start, not gaps: 2500, then
            // 2500 + 4000 = 6500.
            Assert.Matches("<mx:Pause duration=\"6500\" />\\s*<mx:Pause target=\"\\{slide_\\d+_\\w+_shape_" + second.Id, mxml);
            // The final pause, 6500 + 1000 = 7500, ends the effects and calls calloutEndMethod.
            Assert.Contains("<mx:Pause effectEnd=\"effects.end(); calloutEndMethod();\" duration=\"7500\" />", mxml);
            pres.Close();
        }

        [Fact]
        public void LeavesOutHiddenAndUnpublishedSlidesAndPreviewsOneSlide()
        {
            Presentation pres = NewPresentation(PpSlideLayout.ppLayoutBlank, PpSlideLayout.ppLayoutBlank, PpSlideLayout.ppLayoutBlank);
            // Slide 2 is hidden in the slide show, and the publish.xml below marks slide 3 as not
            // published, leaving only slide 1 for the player conversion.
            pres.Slides[2].SlideShowTransition.Hidden = MsoTriState.msoTrue;
            File.WriteAllText(Path.Combine(dir, "course_coral_files", "publish.xml"), "<PublishPresentation><Slides><Slide id=\""
                + pres.Slides[3].SlideID + "\"><Title>Last</Title><PublishSlide>N</PublishSlide><DisplayInTOC>Y</DisplayInTOC></Slide></Slides></PublishPresentation>");

            // ConvertForPlayer skips both, so exactly one mxml is written, slide 1's.
            PptConverter converter = Convert(pres, PptConverter.ConvertSettings.ConvertForPlayer);
            string[] mxmls = Directory.GetFiles(Path.Combine(converter.getTempOutputDir(), "data", "swf"), "*.mxml");
            Assert.Equal(new[] { "slide" + pres.Slides[1].SlideID.ToString("00000") + ".mxml" }, mxmls.Select(Path.GetFileName));

            // A second converter previews slide 3 alone: PreviewSlideID is set and NONE passed,
            // and the unpublished slide is still converted.
            PptConverter preview = new PptConverter(pres, Path.Combine(dir, "course_coral_files") + Path.DirectorySeparatorChar,
                Path.Combine(dir, "out"), TestEnvironment.InstallDir, "en");
            preview.PreviewSlideID = pres.Slides[3].SlideID;
            Assert.True(preview.convertSlides(PptConverter.ConvertSettings.NONE));
            XmlDocument presentation = new XmlDocument();
            presentation.Load(Path.Combine(preview.getTempOutputDir(), "data", "presentation.xml"));
            // The preview's single slide takes its title, Last, from publish.xml.
            Assert.Equal("Last", presentation.SelectSingleNode("/presentation/slide/@title").Value);
            Assert.Equal(1, presentation.SelectNodes("/presentation/slide").Count);
            pres.Close();
        }

        [Fact]
        public void ReportsACompileErrorThroughGetException()
        {
            Presentation pres = NewPresentation(PpSlideLayout.ppLayoutBlank);
            // An install folder holding only flex/bin/mxmlc.bat, a shell script that writes a
            // compiler-style error to stderr and exits with 1.
            string installDir = TestEnvironment.NewTempDir("install") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(installDir + "flex/bin");
            File.WriteAllText(installDir + "flex/bin/mxmlc.bat", "#!/bin/sh\necho 'slide.mxml(3): Error: Type was not found' >&2\nexit 1\n");
            // chmod makes the script executable, which needs a Unix-like host.
            System.Diagnostics.Process.Start("chmod", "+x " + installDir + "flex/bin/mxmlc.bat").WaitForExit();

            // Built directly rather than through Convert, which would fail the test on the
            // expected false result.
            PptConverter converter = new PptConverter(pres, Path.Combine(dir, "course_coral_files") + Path.DirectorySeparatorChar,
                Path.Combine(dir, "out"), installDir, "en");
            Assert.False(converter.convertSlides(PptConverter.ConvertSettings.CONVERT_ALL));
            ConversionException error = Assert.IsType<ConversionException>(converter.getException());
            // The failure comes back as COMPILE_ERROR, with the script's stderr text in Params[0].
            Assert.Equal(ConversionException.COMPILE_ERROR, error.Code);
            Assert.Contains("Type was not found", error.Params[0]);
            pres.Close();
        }
    }
}
