/*
 * Converts the slides of a presentation into the player's slide data, in a temporary folder that
 * the caller (CoralPE's preview and publish) moves into <outDir>\<presentation name>: per slide
 * data\swf\slideNNNNN.mxml written by SlideConverter and compiled into slideNNNNN.swf by the Flex
 * compiler of the install folder (the source removed after, unless CleanupFiles is off), a thumbnail
 * in data\thumb, the slide notes page, the fonts' loader (FontLoader.swf) and data\presentation.xml
 * that lists the slides with their callouts, quizzes and attachments, and the custom tabs (attached
 * files and quiz images copied into data\attachments and data\quiz).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using log4net;
using Microsoft.Office.Interop.PowerPoint;
using ppt2swf.arc;
using ppt2swf.utils;

namespace ppt2swf
{
    /// <summary>
    /// The progress fields, the slide size and the Flash file counter are static, so every instance
    /// in the process shares them; convertSlides resets only the three progress fields when it
    /// starts.
    /// </summary>
    public class PptConverter
    {
        public static readonly ILog logger = LogManager.GetLogger(typeof(PptConverter));

        /// <summary>
        /// convertSlides tells apart only NONE, which keeps the single slide PreviewSlideID even
        /// when it is hidden; every other value keeps the slides that are not hidden and not turned
        /// off in publish.xml.
        /// </summary>
        public enum ConvertSettings
        {
            CONVERT_ALL,
            NONE,           // only the slide PreviewSlideID (preview of a slide)
            DEBUG_WEB,
            POST_PROCESS,
            ConvertForPlayer
        }

        // progress, read by CoralPE's ProcessMonitor from another thread
        public static bool AllSlidesDone;
        public static int CurrSlide;
        public static int TotalSlides;

        /// <summary>
        /// Set in points from PageSetup at the start of convertSlides; they size the thumbnails and
        /// go into presentation.xml as width and height.
        /// </summary>
        public static float SlideWidth;
        public static float SlideHeight;

        private Presentation presentation;
        private string configDir;
        private string outputDir;
        private string tempOutputDir;
        private string installDir;
        private bool lms;
        /// <summary>
        /// When true, Compile deletes each MXML or ActionScript source after a successful compile.
        /// </summary>
        private bool cleanupFiles = true;
        /// <summary>
        /// The failure convertSlides caught, kept for getException; null until a conversion fails.
        /// </summary>
        private Exception exception;
        private string defaultLanguageCode;

        public bool TrialMode = true;
        public string DefaultSlideTitle = "Slide {0}";
        public string PresentationNotesLabel = "Presentation Notes";
        public int PreviewSlideID;

        public PptConverter(Presentation pres, string configDir, string outDir, string installDir, string lang)
        {
            this.presentation = pres;
            this.configDir = configDir;
            this.installDir = installDir;
            this.defaultLanguageCode = lang;
            string name = Path.GetFileNameWithoutExtension(pres.Name);
            // Trailing separators are trimmed first, so an outDir of C:\out\ and a presentation
            // Deck.pptx give C:\out\Deck with a single separator.
            this.outputDir = outDir.TrimEnd('\\', Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + name;
            // A fresh random folder under the system temp path for each instance, so two
            // conversions of the same presentation don't share files: <temp>\coral_<random
            // name>\Deck.
            this.tempOutputDir = Path.Combine(Path.Combine(Path.GetTempPath(), "coral_" + Path.GetRandomFileName()), name);
        }

        public PptConverter(Presentation pres, string configDir, string outDir, string lms, string installDir, string lang)
            : this(pres, configDir, outDir, installDir, lang)
        {
            // Only the exact string LMS turns LMS mode on; presentation.xml then gets mode LMS
            // instead of WEB.
            this.lms = lms == "LMS";
        }

        public bool CleanupFiles
        {
            set { cleanupFiles = value; }
        }

        public bool isCleanupEnabled()
        {
            return cleanupFiles;
        }

        public string DefaultLanguageCode
        {
            get { return defaultLanguageCode; }
        }

        public Exception getException()
        {
            return exception;
        }

        public string getTempOutputDir()
        {
            return tempOutputDir;
        }

        public string getOutputDir()
        {
            return outputDir;
        }

        public bool hasFontSubstitutionOccurred()
        {
            return FontTracker.hasFontSubstitutionOccurred();
        }

        public Dictionary<string, string> getFontMapping()
        {
            return FontTracker.getFontMapping();
        }

        public static string getFlashMovieFilename()
        {
            return NextFlashFilename(Constants.FLASH_MOVIE_EXTENSION_NAME);
        }

        public static string getFlashLiveVideoFilename()
        {
            return NextFlashFilename(Constants.FLASH_LIVE_VIDEO_EXTENSION_NAME);
        }

        /// <summary>
        /// One counter for both movie and live video names, never reset, so a movie made after live
        /// video 1 is numbered 2.
        /// </summary>
        private static int flashFileCount;

        private static string NextFlashFilename(string extension)
        {
            flashFileCount++;
            return Constants.FLASH_MOVIE_BASE_FILENAME + flashFileCount + extension;
        }

        /// <summary>
        /// Returns true when every step below finishes; any exception stops the run at that step,
        /// is logged and kept for getException, and false is returned, with the temp folder left as
        /// far as it got.
        /// </summary>
        public bool convertSlides(ConvertSettings setting)
        {
            AllSlidesDone = false;
            CurrSlide = 0;
            TotalSlides = 0;
            XmlWriter presWriter = null;
            try
            {
                string swfDir = Path.Combine(Path.Combine(tempOutputDir, "data"), "swf");
                Directory.CreateDirectory(swfDir);
                string version = presentation.Application.Version;
                Ppt2SwfUtils.AppPath = installDir;
                Ppt2SwfUtils.setVersion(version);
                SlideWidth = presentation.PageSetup.SlideWidth;
                SlideHeight = presentation.PageSetup.SlideHeight;

                XmlDocument globalDoc = new XmlDocument();
                // The globals file under APPDATA must exist, or Load throws and the conversion
                // fails; a missing AudioBitRate gives 64, and a non-numeric one throws.
                globalDoc.Load(Environment.GetEnvironmentVariable("APPDATA") + Constants.GLOBALS_PATH);
                XmlNode node = globalDoc.SelectSingleNode("descendant::FlashCompSettings/AudioBitRate");
                int bitrate = node != null ? int.Parse(node.InnerText) : 64;

                XmlDocument publishDoc = new XmlDocument();
                // publish.xml is optional: without it the document stays empty, every query below
                // finds nothing, and the defaults apply (search on, all visible slides, default
                // titles, no rows).
                if (File.Exists(configDir + "publish.xml"))
                    publishDoc.Load(configDir + "publish.xml");
                node = publishDoc.SelectSingleNode("descendant::PlayerSettings/AllowSearch");
                bool searchEnabled = node == null || node.InnerText != Constants.NO;

                List<Slide> slides = new List<Slide>();
                foreach (Slide slide in presentation.Slides)
                {
                    // A PublishSlide of NO drops the slide; a missing node or any other value
                    // keeps it.
                    XmlNode slideNode = publishDoc.SelectSingleNode("descendant::Slides/Slide[@id='" + slide.SlideID + "']/PublishSlide");
                    if (setting == ConvertSettings.NONE ? slide.SlideID == PreviewSlideID
                        : slide.SlideShowTransition.Hidden != Microsoft.Office.Core.MsoTriState.msoTrue && (slideNode == null || slideNode.InnerText != Constants.NO))
                        slides.Add(slide);
                }
                // Set before the loop, so a monitor comparing CurrSlide with TotalSlides sees the
                // real total from the first slide on.
                TotalSlides = slides.Count;

                // The notes writer gets its path and title before the loop's first addEntry.
                SlideNotesWriter.setPath(swfDir);
                SlideNotesWriter.setTitle(PresentationNotesLabel);
                Directory.CreateDirectory(Path.Combine(Path.Combine(tempOutputDir, "data"), "thumb"));

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                presWriter = XmlWriter.Create(Path.Combine(Path.Combine(tempOutputDir, "data"), Constants.PRESENTATION_FILENAME), settings);
                presWriter.WriteStartDocument();
                // the presentation's own values as child elements: the player gets the root's inner XML only
                presWriter.WriteStartElement("presentation");
                presWriter.WriteElementString("title", Path.GetFileNameWithoutExtension(presentation.Name));
                presWriter.WriteElementString("width", XmlConvert.ToString(SlideWidth));
                presWriter.WriteElementString("height", XmlConvert.ToString(SlideHeight));
                presWriter.WriteElementString("lang", defaultLanguageCode);
                presWriter.WriteElementString("mode", lms ? "LMS" : "WEB");
                presWriter.WriteElementString("notes", "swf/" + Constants.SLIDENOTES_FILENAME);

                foreach (Slide slide in slides)
                {
                    CurrSlide++;
                    // Zero-padded to five digits and shared by the SWF, thumbnail and narration
                    // names: SlideID 256 gives slide00256.swf and a thumbnail slide00256 with the
                    // JPG extension.
                    string id = slide.SlideID.ToString().PadLeft(5, '0');
                    XmlNode slideNode = publishDoc.SelectSingleNode("descendant::Slides/Slide[@id='" + slide.SlideID + "']");
                    // An empty or missing Title falls back to DefaultSlideTitle with the slide's
                    // position in the deck, so the fourth slide is Slide 4 even when earlier
                    // slides were skipped.
                    string title = slideNode != null && slideNode["Title"] != null && slideNode["Title"].InnerText != ""
                        ? slideNode["Title"].InnerText : string.Format(DefaultSlideTitle, slide.SlideIndex);

                    SlideConverter sc = new SlideConverter(globalDoc);
                    sc.PptVersion = version;
                    sc.ShowWatermark = TrialMode;
                    sc.SearchEnabled = searchEnabled;
                    // Narration is optional and is looked up by the padded id in
                    // configDir\narration; sc.Slide is set only on this path.
                    string narration = configDir + "narration" + Path.DirectorySeparatorChar + "slide" + id + Constants.EXT_MP3;
                    if (File.Exists(narration))
                    {
                        sc.Slide = slide;
                        sc.AddNarration(narration, bitrate);
                    }
                    string mxml = sc.WriteToMxmlFile(slide, tempOutputDir);
                    // A failed compile throws ConversionException, which ends the whole conversion
                    // at this slide.
                    Compile(mxml, Path.Combine(swfDir, "slide" + id + ".swf"));

                    string thumb = "slide" + id + Constants.EXT_JPG;
                    // The longer side is scaled to THUMB_MAX_SIZE and the other in proportion: a
                    // 720 × 540 slide gets a width of THUMB_MAX_SIZE and a height of three
                    // quarters of it, each cut to whole pixels by the casts.
                    double scale = Constants.THUMB_MAX_SIZE / Math.Max(SlideWidth, SlideHeight);
                    slide.Export(Path.Combine(Path.Combine(Path.Combine(tempOutputDir, "data"), "thumb"), thumb), "JPG", (int)(SlideWidth * scale), (int)(SlideHeight * scale));

                    // the notes as the player shows them (HTML with the embedded fonts), and as text on the notes page
                    string notes = Ppt2SwfUtils.InjectEmbeddedFonts(new SlideNotes(slide).getText(true));
                    SlideNotesWriter.addEntry(title, HtmlUtils.StripHTMLTags(notes));

                    presWriter.WriteStartElement("slide");
                    presWriter.WriteAttributeString("id", slide.SlideID.ToString());
                    presWriter.WriteAttributeString("title", title);
                    presWriter.WriteAttributeString("swf", "swf/slide" + id + ".swf");
                    presWriter.WriteAttributeString("thumb", "thumb/" + thumb);
                    presWriter.WriteAttributeString("duration", sc.duration);
                    XmlNode toc = slideNode != null ? slideNode["DisplayInTOC"] : null;
                    // With no DisplayInTOC setting, the slide appears in the table of contents.
                    presWriter.WriteAttributeString("toc", toc != null ? toc.InnerText : Constants.YES);
                    presWriter.WriteElementString("notes", notes);
                    if (searchEnabled)
                    {
                        // One text element for each shape that has text, for the player's search;
                        // shapes without text are skipped.
                        foreach (Shape shape in slide.Shapes)
                        {
                            string text = Ppt2SwfUtils.extractText(shape);
                            if (!string.IsNullOrEmpty(text))
                                presWriter.WriteElementString("text", text);
                        }
                    }
                    // Written before the slide's end tag, so the rows whose slideId matches nest
                    // inside this slide element.
                    WriteRows(presWriter, publishDoc.SelectNodes("descendant::*[@slideId='" + slide.SlideID + "']"));
                    presWriter.WriteEndElement();
                }
                // Set once the slide loop ends, before the presentation rows and the font loader
                // are written.
                AllSlidesDone = true;

                // the whole presentation's attachments and the custom tabs (not the dummy row that keeps the table)
                WriteRows(presWriter, publishDoc.SelectNodes("descendant::*[@slideId='0'] | descendant::CustomTabs/Tab[id != '999']"));

                presWriter.WriteEndElement();
                presWriter.WriteEndDocument();
                presWriter.Close();
                // Cleared after Close, so the finally block does not close the writer a second
                // time.
                presWriter = null;
                if (slides.Count > 0)
                    SlideNotesWriter.close();

                // the fonts the slides use, embedded once for all of them
                string fontLoader = Path.Combine(swfDir, Constants.FONT_FILE_NAME + ".as");
                File.WriteAllText(fontLoader, "package {\n  import flash.display.Sprite;\n  public class " + Constants.FONT_FILE_NAME
                    + " extends Sprite {\n" + FontTracker.getEmbedString() + ";\n  }\n}\n");
                Compile(fontLoader, Path.Combine(swfDir, Constants.FONT_FILE_NAME + ".swf"));
                return true;
            }
            catch (Exception e)
            {
                logger.Error("Conversion failed", e);
                exception = e;
                return false;
            }
            finally
            {
                if (presWriter != null)
                    presWriter.Close();
            }
        }

        /// <summary>
        /// Compiles an MXML or ActionScript file into a SWF with the Flex compiler of the install folder.
        /// </summary>
        private void Compile(string source, string output)
        {
            Process compiler = new Process();
            compiler.StartInfo.FileName = installDir + Constants.MXMLC_PATH;
            compiler.StartInfo.Arguments = "\"" + source + "\" -use-network=false -output \"" + output + "\" -compiler.optimize -debug=false";
            compiler.StartInfo.WorkingDirectory = Path.GetDirectoryName(source);
            compiler.StartInfo.CreateNoWindow = true;
            compiler.StartInfo.UseShellExecute = false;
            compiler.StartInfo.RedirectStandardOutput = true;
            compiler.StartInfo.RedirectStandardError = true;
            logger.Info("Compiling " + source);
            compiler.Start();
            // Standard error is drained asynchronously while standard output is read to its end,
            // so a full error pipe cannot stall the compiler before ReadToEnd returns.
            System.Threading.Tasks.Task<string> errorsRead = compiler.StandardError.ReadToEndAsync();
            string messages = compiler.StandardOutput.ReadToEnd().Trim();
            string errors = errorsRead.Result.Trim();
            compiler.WaitForExit();
            // A non-zero exit code throws with both streams joined, so the message shows the
            // compiler's output and errors; the source is then kept.
            if (compiler.ExitCode != 0)
            {
                throw new ConversionException(ConversionException.COMPILE_ERROR, new string[] { messages + "\n" + errors });
            }
            // the source is not published
            if (cleanupFiles)
                File.Delete(source);
        }

        /// <summary>
        /// Writes rows of publish.xml (callouts, quizzes, attachments, custom tabs) into presentation.xml. Attached files
        /// (not links) and quiz images are copied into the player's data, and the rows name the copies.
        /// </summary>
        private void WriteRows(XmlWriter writer, XmlNodeList rows)
        {
            foreach (XmlNode row in rows)
            {
                // translate upper-cases the letters l, i, n and k, so any casing of link (Link,
                // LINK) is skipped; every other AttachType counts as a file and is copied.
                foreach (XmlNode file in row.SelectNodes("Attach[translate(AttachType, 'link', 'LINK') != 'LINK']/Filename"))
                    CopyIntoData(file, Constants.ATTACH_PATH);
                // self:: matches only when the row itself is a Quiz; for other rows the node is
                // null and CopyIntoData returns at once.
                CopyIntoData(row.SelectSingleNode("self::Quiz/Image"), Constants.QUIZ_IMG_PATH);
                // Written after the copies, so the row names the data paths; publishDoc is changed
                // here only in memory and is never saved.
                row.WriteTo(writer);
            }
        }

        /// <summary>
        /// Copies the file a row names into the data folder dataPath (Constants.ATTACH_PATH, QUIZ_IMG_PATH) and names the
        /// copy in the row, relative to data\. A file that is not there stays as it is: the publish already asked about it.
        /// </summary>
        private void CopyIntoData(XmlNode fileNode, string dataPath)
        {
            if (fileNode == null || !File.Exists(fileNode.InnerText))
                return;
            string name = Path.GetFileName(fileNode.InnerText);
            Directory.CreateDirectory(tempOutputDir + dataPath);
            // Overwrite is on, so two rows naming files of the same name from different folders
            // end up with one copy, the later one.
            File.Copy(fileNode.InnerText, tempOutputDir + dataPath + name, true);
            // The row gets the copy's path relative to data, with forward slashes: if dataPath
            // were \data\attachments\ and DATA_PATH \data\, report.pdf would become
            // attachments/report.pdf.
            fileNode.InnerText = dataPath.Substring(Constants.DATA_PATH.Length).Replace('\\', '/') + name;
        }
    }
}
