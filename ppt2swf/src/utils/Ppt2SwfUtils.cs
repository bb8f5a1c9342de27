using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using ppt2swf.shapes;
using ppt2swf.Properties;
using log4net;

using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

using System.Linq;
using System.Runtime.InteropServices;

namespace ppt2swf.utils
{
    /// <summary>
    /// This class provides static methods that handle communication with the
    /// Microsoft Office API, extracting the relevant presentation data.
    /// </summary>
    public class Ppt2SwfUtils
    {
        /// <summary>
        /// An output diagnostic log used throughout the Ppt2SwfUtils class.  Log
        /// files are configured by default to reside in the user's temp
        /// directory, and are configurable by editing the log4net.xml file residing
        /// in the converter's parent directory.
        /// </summary>
        public static readonly ILog logger = LogManager.GetLogger(typeof(PptConverter));

        /// <summary>
        /// Full path to the converter's installation directory
        /// </summary>
        public static string AppPath;

        // The PowerPoint version in use
        private static string pptVersion = "";       

        [DllImport("winmm.dll", CharSet = CharSet.Unicode)]
        private static extern int mciSendString(
          string lpstrCommand, StringBuilder lpstrReturnString,
          int uReturnLength, IntPtr hwndCallback);
        [DllImport("winmm.dll", CharSet = CharSet.Unicode)]
        private static extern bool mciGetErrorString(int fdwError,
          StringBuilder lpszErrorText, int cchErrorText);

        /// <summary>
        /// Use as a class's private constructor to enforce singleton behavior
        /// </summary>
        private Ppt2SwfUtils()
        {
        }

        ///<summary>
        /// Set the PowerPoint version in use
        /// </summary>
        public static void setVersion(String ver)
        {
            pptVersion = ver;
        }

        ///<summary>
        ///PowerPoint uses the BGR byte ordering for colors, but that doesn't
        ///work in flash.
        ///</summary>
        public static int convertBGRToRGB(int srcColor)
        {
            uint dstColor = (uint)srcColor;
            unsafe
            {
                byte tmp;
                tmp = *((byte*)&dstColor);
                //R = B
                *((byte*)&dstColor) = *((byte*)(&srcColor) + 2);
                //B = R
                *((byte*)(&dstColor) + 2) = tmp;
                //G = G
            }
            return (int)dstColor;
        }

        /// <summary>
        /// Start a new Flex Canvas that wraps some shapes.
        /// This a container for other Flex components.
        /// </summary>
        /// <param name="writer">Xml writer to receive "startWrapper" contents</param>
        /// <param name="id">the PowerPoint Shape Name</param>
        public static void StartWrapper(XmlWriter writer, string id, double offX, double offY)
        {
            writer.WriteStartElement("Canvas", "http://www.adobe.com/2006/mxml");
            writer.WriteAttributeString("x", Convert.ToString(-1.0 * offX));
            writer.WriteAttributeString("y", Convert.ToString(-1.0 * offY));

            double width = 100.0;
            if (offX > 0)
            {
                width *= (PptConverter.SlideWidth + offX) / PptConverter.SlideWidth;
            }
            double height = 100.0;
            if (offY > 0)
            {
                height *= (PptConverter.SlideHeight + offY) / PptConverter.SlideHeight;
            }

            writer.WriteAttributeString("width", width + "%");
            writer.WriteAttributeString("height", height + "%");

            writer.WriteAttributeString("id", id);
            writer.WriteAttributeString("verticalScrollPolicy", "off");
            writer.WriteAttributeString("horizontalScrollPolicy", "off");
        }

        public static void StartWrapper(XmlWriter writer, string id)
        {
            StartWrapper(writer, id, 0, 0);
        }

        /// <summary>
        /// End of the Flex Canvas that wraps some shapes.
        /// This a container for other Flex components.
        /// </summary>
        /// <param name="writer">Xml writer to receive "startWrapper" contents</param>
        public static void EndWrapper(XmlWriter writer)
        {
            writer.WriteEndElement();
        }

        /// <summary>
        /// Convert color to RGB format used by XML tags
        /// </summary>
        public static string colorToString(int color)
        {
            return "#" + Convert.ToString(convertBGRToRGB(color), 16);
        }

        /// <summary>
        /// Export a slide background image.
        /// </summary>
        /// <param name="aSlide">A PowerPoint slide.</param>
        /// <param name="aPath">The destination path to export the image to.</param>
        /// <param name="aFilter">Filetype (i.e.: png, gif, jpg, etc)</param>
        /// <param name="aScaleX">The x-pixel resolution at which the image is exported.</param>
        /// <param name="aScaleY">The y-pixel resolution at which the image is exported.</param>
        public static void exportSlideImage(Slide aSlide, string aPath, string aFilter, int aScaleX, int aScaleY)
        {
            // Slide.Export() does not work for slides which contain OLE control objects.
            // We've chosen the simplest yet ugliest workaround - just return a placeholder image if one is found
            bool containsChart = false;
            if (Environment.OSVersion.Version.Major > 5) // Assume we're not running on XP 64-bit Edition
            {
                IEnumerator shapeEnumerator = aSlide.Shapes.GetEnumerator();
                while (shapeEnumerator.MoveNext())
                {
                    Shape tempShape = (Shape)shapeEnumerator.Current;
                    if (tempShape.Type == MsoShapeType.msoOLEControlObject)
                    {
                        containsChart = true;
                        break;
                    }
                }
            }

            if (containsChart)
            {
                Resources.thumbnail_unavailable.Save(aPath);
                return;
            }

            aSlide.Export(aPath, aFilter, aScaleX, aScaleY);
        }

        //Dispatches the shape to the appropriate shape processor
        public static void addShapeToSwf(XmlWriter writer, Shape shape, string swfDir, bool isMasterSlide, ArrayList hiddenObjects, string parentId)
        {
            bool shapeIsAFlashControl = false;

            //Check for media placeholder and photo album
            if (shape.Type == MsoShapeType.msoPlaceholder)
            {
                logger.Info("Placeholder type is " + shape.PlaceholderFormat.Type);
            }

            if (shape.Type == MsoShapeType.msoAutoShape)
            {
                logger.Info("Autoshape type is " + shape.AutoShapeType);
            }

            if (shape.Type == MsoShapeType.msoMedia)
            {
                logger.Info("Media type is " + shape.MediaType);
            }

            //Confirm the object is a Shockwave Flash object
            if (shape.Type == MsoShapeType.msoOLEControlObject)
            {
                try
                {
                    logger.Info("Casting...");
                    ShockwaveFlashObjects.ShockwaveFlash theObject =
                        ((ShockwaveFlashObjects.ShockwaveFlash)shape.OLEFormat.Object);
                    if (File.Exists(theObject.Movie)) shapeIsAFlashControl = true;
                }
                catch (InvalidCastException)
                {
                    logger.Info("msoOLEControlObject is not a Shockwave Flash Object.");
                }
            }
            FlashShape wrapper = null;

            switch (shape.Type)
            {
                //Export these shapes as pictures.
                case MsoShapeType.msoShapeTypeMixed:
                case MsoShapeType.msoChart:
                case MsoShapeType.msoEmbeddedOLEObject:
                case MsoShapeType.msoLinkedOLEObject:
                case MsoShapeType.msoPicture:
                case MsoShapeType.msoTextEffect:
                case MsoShapeType.msoDiagram:
                case MsoShapeType.msoInk:
                case MsoShapeType.msoInkComment:
                case MsoShapeType.msoSmartArt:
                    wrapper = new PictureShape(writer, shape, swfDir);
                    break;

                case MsoShapeType.msoAutoShape:
                case MsoShapeType.msoCallout:
                case MsoShapeType.msoFreeform:
                case MsoShapeType.msoTextBox:
                    if (shape.HasTable == MsoTriState.msoTrue)
                        wrapper = new TableShape(writer, shape, swfDir);
                    else if (IsWordArt(shape))
                        wrapper = new PictureShape(writer, shape, swfDir);
                    else
                        wrapper = new AutoShape(writer, shape, swfDir);
                    break;

                case MsoShapeType.msoComment:
                    break;

                //For group shapes, recursively scan for its inner shapes
                case MsoShapeType.msoGroup:
                    string swfId = FlashShape.GetShapeId(shape);
                    if (parentId != null && parentId.Length > 0)
                        swfId = parentId + "_" + swfId;
                    if (shape.AlternativeText.Equals("This is a chart"))
                        wrapper = new ExcelChart(writer, shape, swfDir);
                    else
                        AddGroupShape(writer, shape, swfDir, isMasterSlide, hiddenObjects, swfId);
                    break;

                case MsoShapeType.msoFormControl:
                    break;

                case MsoShapeType.msoLine:
                    wrapper = new LineShape(writer, shape, swfDir);
                    break;

                case MsoShapeType.msoLinkedPicture:
                    wrapper = new LinkedPictureShape(writer, shape, swfDir);
                    break;

                case MsoShapeType.msoOLEControlObject:
                    if (shapeIsAFlashControl)
                        wrapper = new FlashMovieShape(writer, shape, swfDir, AppPath);
                    else
                        wrapper = new PictureShape(writer, shape, swfDir);
                    break;

                case MsoShapeType.msoPlaceholder:
                    if (shape.HasTable == MsoTriState.msoTrue)
                    {
                        wrapper = new TableShape(writer, shape, swfDir);
                    }
                    else if (shape.HasTextFrame == MsoTriState.msoTrue
                        && shape.TextFrame.HasText == MsoTriState.msoTrue
                        && shape.TextFrame.TextRange.ParagraphFormat.TextDirection == Microsoft.Office.Interop.PowerPoint.PpDirection.ppDirectionRightToLeft)
                    {
                        wrapper = new PictureShape(writer, shape, swfDir);
                    }
                    else
                        addPlaceholderToSwf(writer, shape, swfDir, isMasterSlide, hiddenObjects);
                    break;

                case MsoShapeType.msoMedia:
                    wrapper = new MediaShape(writer, shape, swfDir);
                    break;

                case MsoShapeType.msoScriptAnchor:
                    break;
                case MsoShapeType.msoTable:
                    wrapper = new TableShape(writer, shape, swfDir);
                    break;
                case MsoShapeType.msoCanvas:
                    break;
            }
            if (wrapper != null)
            {
                wrapper.IsMasterShape = isMasterSlide;
                wrapper.HiddenObjects = hiddenObjects;
                wrapper.ParentId = parentId;
                wrapper.addShape();
            }
        }

        public static bool IsWordArt(Shape shape)
        {
            try
            {
                bool validPreset = false;
                try
                {
                    //This will fail if it's not an EffectShape
                    MsoPresetTextEffectShape presetShape = shape.TextEffect.PresetShape;
                    validPreset = true;
                }
                catch (Exception)
                {
                    //Ignore
                }
                if (!validPreset && shape.TextEffect.PresetTextEffect != MsoPresetTextEffect.msoTextEffectMixed) validPreset = true;
                return validPreset;
            }
            catch (Exception)
            {
                return false;
            }

        }

        private static void AddGroupShape(XmlWriter writer, Shape shape, string swfDir, bool isMasterSlide, ArrayList hiddenObjects, string parentId)
        {
            string swfId = parentId;
            logger.Info("Processing a groupshape " + swfId);

            //Create a duplicate of the group shape and move the group to the top-left corner
            //of the slide, and then set top left of child objects be based on the top left
            //of the group itself so that we don't have to deal with offsetting
            Shape shapeDupe = shape.Duplicate()[1];
            shapeDupe.Left = shape.Left;
            shapeDupe.Top = shape.Top;
            ShapeRange ranges = shapeDupe.Ungroup();

            StartWrapper(writer, swfId);

            if (hiddenObjects.Contains(swfId))
            {
                writer.WriteAttributeString("visible", "false");
            }

            foreach (Shape shapeChild in ranges)
            {
                logger.Info("Adding child shape " + shapeChild.Id + " of type " + shapeChild.Type);
                addShapeToSwf(writer, shapeChild, swfDir, isMasterSlide, hiddenObjects, swfId);
                //Cleanup the group duplicate (if we deleted it it would delete all the shapes)
                shapeChild.Delete();
            }

            EndWrapper(writer);

            logger.Info("End groupshape " + swfId);
        }

        //Dispatches the placeholder shape to the correct PlaceholderSwfShape subclass.
        public static void addPlaceholderToSwf(XmlWriter writer, Shape shape, string swfDir, bool isMasterSlide, ArrayList hiddenObjects)
        {
            FlashShape wrapper = null;

            switch (shape.PlaceholderFormat.Type)
            {
                case PpPlaceholderType.ppPlaceholderMixed:
                case PpPlaceholderType.ppPlaceholderBitmap:
                case PpPlaceholderType.ppPlaceholderBody:
                case PpPlaceholderType.ppPlaceholderCenterTitle:
                case PpPlaceholderType.ppPlaceholderChart:
                case PpPlaceholderType.ppPlaceholderDate:
                case PpPlaceholderType.ppPlaceholderFooter:
                case PpPlaceholderType.ppPlaceholderHeader:
                case PpPlaceholderType.ppPlaceholderMediaClip:
                case PpPlaceholderType.ppPlaceholderOrgChart:
                case PpPlaceholderType.ppPlaceholderSlideNumber:
                case PpPlaceholderType.ppPlaceholderSubtitle:
                case PpPlaceholderType.ppPlaceholderTable:
                case PpPlaceholderType.ppPlaceholderTitle:
                case PpPlaceholderType.ppPlaceholderVerticalBody:
                case PpPlaceholderType.ppPlaceholderVerticalTitle:
                    wrapper = new AutoShape(writer, shape, swfDir);
                    break;

                case PpPlaceholderType.ppPlaceholderVerticalObject:
                    break;

                case PpPlaceholderType.ppPlaceholderObject:
                    try
                    {
                        System.Drawing.Image.FromFile(shape.LinkFormat.SourceFullName).Dispose();
                        wrapper = new LinkedPictureShape(writer, shape, swfDir);
                    }
                    catch (Exception ex)
                    {
                        logger.Info("Exception caught while processing object placeholder; exporting as autoshape by default", ex);
                        wrapper = new AutoShape(writer, shape, swfDir);
                    }
                    break;

                case PpPlaceholderType.ppPlaceholderPicture:
                    wrapper = new PictureShape(writer, shape, swfDir);
                    break;
            }
            if (wrapper != null)
            {
                wrapper.IsMasterShape = isMasterSlide;
                wrapper.HiddenObjects = hiddenObjects;
                wrapper.addShape();
            }
        }

        /// <summary>
        /// Export a shape image.
        /// </summary>
        /// <param name="shape">PowerPoint Image.</param>
        /// <param name="imagePath">The destination path to export the image to.</param>
        public static void exportShapeImage(Shape shape, string imagePath)
        {
            exportShapeImage(shape, imagePath, PpShapeFormat.ppShapeFormatPNG, 0, 0, PpExportMode.ppScaleToFit);
        }


        /// <summary>
        /// Export a shape image.
        /// </summary>
        /// <param name="shape">PowerPoint Image.</param>
        /// <param name="imagePath">The destination path to export the image to.</param>
        /// <param name="format">PpShapeFormat</param>
        /// <param name="width">Image width</param>
        /// <param name="height">Image height</param>
        /// <param name="exportMode">PpExportMode</param>
        public static void exportShapeImage(Shape shape, string imagePath, 
            Microsoft.Office.Interop.PowerPoint.PpShapeFormat format, 
            int width,
            int height,
            PpExportMode exportMode)
        {
            logger.Debug("Exporting image to " + imagePath);

            if (shape.Rotation == 0 || shape.Connector == MsoTriState.msoTrue)
            {
                shape.Export(imagePath, format, width, height, exportMode);
                return;
            }

            //For some reason the width and heights aren't affected
            //by the rotation of the shape. So we need to rotate the shape before
            //exporting the image.
            float rotation = shape.Rotation;
            shape.Rotation = 0;
            shape.Export(imagePath, format, width, height, exportMode);
            shape.Rotation = rotation;
        }

        public static void exportMediaFile(Shape shape, string mediaPath)
        {
            if (shape.Type != MsoShapeType.msoMedia)
                return;

            ConfigLoader configLoader = new ConfigLoader(Environment.GetEnvironmentVariable("APPDATA")
                    + @"\Coral\coral-settings.xml");
            string bitRate = configLoader.getValue("descendant::FlashCompSettings/AudioBitRate");
            logger.Info("Extracting audio from presentation: " + mediaPath);
            if (shape.MediaType == PpMediaType.ppMediaTypeSound)
            {
                SoundFormat shapeSoundFormat = shape.SoundFormat;
                if (shapeSoundFormat != null)
                {
                    PpSoundFormatType mediaFormatType = shapeSoundFormat.Type;

                    if (mediaFormatType == PpSoundFormatType.ppSoundMIDI)
                    {
                        if (shapeSoundFormat.SourceFullName.ToUpper().EndsWith("MP3"))
                        {
                            // Export MP3 file
                            shapeSoundFormat.Export(mediaPath + ".mp3");
                            // Compress?
                            if (File.Exists(mediaPath + ".mp3"))
                                ConvertWavToMp3(mediaPath + ".mp3", mediaPath + ".mp3",bitRate);
                        }
                    }
                    else if (mediaFormatType == PpSoundFormatType.ppSoundWAV)
                    {
                        // It's a WAV file
                        shapeSoundFormat.Export(mediaPath + ".wav");
                        logger.Info(mediaPath + " is in WAV format. Converting to MP3...");
                        // Convert to MP3
                        if (File.Exists(mediaPath + ".wav"))
                            ConvertWavToMp3(mediaPath + ".wav", mediaPath + ".mp3",bitRate);
                    }
                }
            }
        }

        /// <summary>
        ///Converts a Wav file to an Mp3
        /// </summary>
        /// <param name="wavFile"></param>
        /// <param name="mp3File"></param>
        public static void ConvertWavToMp3(string wavFile, string mp3File, string bitRate)
        {

            bool tempConvert = false;
            if (!File.Exists(wavFile)) logger.Info("Not exists: " + wavFile);
            string conversionSource = String.Empty;
            if (wavFile == mp3File)
            {
                logger.Info("Source file = Target file");
                tempConvert = true;
                conversionSource = wavFile + "_new.mp3";
                if (File.Exists(wavFile)) logger.Info(wavFile + " exists");
                File.Move(wavFile, conversionSource);
                wavFile = conversionSource;
            }
            string lamePath = (AppPath.TrimEnd('\\') + Path.DirectorySeparatorChar + "\\lame\\lame.exe");
            string sArguments = " -b " + bitRate + " --resample 44.1 \"" + wavFile + "\" \"" + mp3File + "_temp.mp3\"";
            Process pProcess = new Process();

            pProcess.StartInfo.CreateNoWindow = true;
            pProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

            pProcess.StartInfo.Arguments = sArguments; //argument
            pProcess.StartInfo.FileName = lamePath;
            logger.Info("Invoking LAME at " + lamePath);
            logger.Info("Arguments: " + sArguments);
            bool started = false;
            try {
                pProcess.Start();
                started = true;
                pProcess.WaitForExit();
            } catch (Exception ex) {
                // Explicitly catch File not found errors
                logger.Info("Cannot run LAME at " + lamePath, ex);
            }

            int retVal = (started && pProcess.HasExited) ? pProcess.ExitCode : -1;
            bool conversionSuccessful = (retVal == 0);
            logger.Debug("Lame return code: " + retVal);
            if (started && !pProcess.HasExited)
            {
                pProcess.Kill();
            }
            pProcess.Dispose();
            if (conversionSuccessful)
            {
                File.Move(mp3File + "_temp.mp3", mp3File);
            }
            else if (tempConvert)
            {
                File.Move(conversionSource, mp3File);
                tempConvert = false;
            }
            // Cleanup files
            if (tempConvert)
            {
                logger.Info("Deleting temp mp3");
                try
                {
                    File.SetAttributes(conversionSource, FileAttributes.Normal);
                    File.Delete(conversionSource);
                }
                catch
                {
                    logger.Info("Cannot delete " + conversionSource);
                }
            }
        }

        /// <summary>
        /// Gets the length in milliseconds.
        /// </summary>
        /// <returns></returns>
        public static int GetLengthOfMp3File(string aFullFilePath)
        {
            StringBuilder sbShortPathName = new StringBuilder(1024);
            StringBuilder sbErrorText = new StringBuilder(1024);
            IntPtr callBackWindow = IntPtr.Zero;

            string startString;
            int intResult;

            //Check for an MP3 file. Obviously this doesn't count spoofed extensions and such.
            if (!aFullFilePath.ToUpper().EndsWith("MP3")) return -1;

            // Close all MCI devices.
            mciSendString("close all", sbShortPathName, 1024, IntPtr.Zero);

            // Open a specific audio file, storing it up with the name tempsound.
            startString = "open \"" + aFullFilePath + "\" type MPEGVideo alias tempsound";
            intResult = mciSendString(startString, sbShortPathName, 1024, callBackWindow);
            logger.Info("MCI results: intResult: " + intResult + "; Desc: " + sbShortPathName + "; Error? " + mciGetErrorString(intResult, sbErrorText, 1024));

            // in the previous mciSendString method, the first parameter 'mStartString', well is the most important thing.
            // If it was successful, it would return zero - if it failed, it would return an error code.
            if (intResult != 0)
            {
                return -1;
            }

            // Determine the time the file is currently set to - this depends on user preferences.
            startString = "status tempsound time format";
            intResult = mciSendString(startString, sbShortPathName, 1024, callBackWindow);
            logger.Info("MCI results: intResult: " + intResult + "; Desc: " + sbShortPathName + "; Error? " + mciGetErrorString(intResult, sbErrorText, 1024));
            if (intResult != 0)
            {
                mciSendString("close all", sbShortPathName, 1024, IntPtr.Zero);
                return -1;
            }

            // If the audio file isn't in milliseconds, change it to be that.
            if (!(sbShortPathName.ToString().ToUpper().Contains("MILLISECONDS")))
            {
                startString = "set tempsound time format milliseconds";
                intResult = mciSendString(startString, sbShortPathName, 1024, callBackWindow);
                logger.Info("MCI results: intResult: " + intResult + "; Desc: " + sbShortPathName + "; Error? " + mciGetErrorString(intResult, sbErrorText, 1024));
                if (intResult != 0)
                {
                    mciSendString("close all", sbShortPathName, 1024, IntPtr.Zero);
                    return -1;
                }
            }

            // Now determine the length of the file in the currently selected format (should be milliseconds).
            startString = "status tempsound length";
            intResult = mciSendString(startString, sbShortPathName, 1024, callBackWindow);
            logger.Info("MCI results: intResult: " + intResult + "; Desc: " + sbShortPathName + "; Error? " + mciGetErrorString(intResult, sbErrorText, 1024));
            if (intResult != 0)
            {
                mciSendString("close all", sbShortPathName, 1024, IntPtr.Zero);
                return -1;
            }

            // Close all audio recordings to free up the MCI device.
            mciSendString("close all", sbShortPathName, 1024, IntPtr.Zero);

            // Return the results from the length query.
            return Int32.Parse(sbShortPathName.ToString());
        }

        /// <summary>
        /// Add text run to XML
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="tr"></param>
        public static void addTextRun(XmlWriter writer, TextRange tr)
        {
            bool bold = (tr.Font.Bold == MsoTriState.msoTrue);
            bool italic = (tr.Font.Italic == MsoTriState.msoTrue);
            string fontName = FontTracker.getFontAlias(getUsedFont(tr), bold, italic, tr.Text);
            double fontSize = tr.Font.Size;
            if (tr.Font.Superscript == MsoTriState.msoTrue || tr.Font.Subscript == MsoTriState.msoTrue)
            {
                fontSize = tr.Font.Size * 0.66;
            }
            writer.WriteAttributeString("fontFamily", fontName);
            writer.WriteAttributeString("fontSize", XmlConvert.ToString(fontSize));
            bool underline = (tr.Font.Underline == MsoTriState.msoTrue);
            int color = tr.Font.Color.RGB;
            if (tr.ActionSettings[PpMouseActivation.ppMouseClick].Action != PpActionType.ppActionNone 
                || tr.ActionSettings[PpMouseActivation.ppMouseOver].Action != PpActionType.ppActionNone)
            {
                underline = true;
                try
                {
                    color = tr.Application.ActivePresentation.SlideMaster.ColorScheme.get_Colors(PpColorSchemeIndex.ppAccent2).RGB;
                }
                catch (Exception)
                {
                    //Ignore
                }
            }
            writer.WriteAttributeString("color", Ppt2SwfUtils.colorToString(color));
            if (bold) writer.WriteAttributeString("fontWeight", "bold");
            if (italic) writer.WriteAttributeString("fontStyle", "italic");
            if (underline) writer.WriteAttributeString("textDecoration", "underline");
            logger.Info("Text is "+tr.Text);
            writer.WriteAttributeString("text", cleanAttributeString(tr.Text));
        }

        //Escapes curly brackets (they signal embedded style expressions)
        private static string cleanAttributeString(string text)
        {
            return text.Replace("{", "\\{").Replace("}", "\\}");
        }

        /// <summary>
        /// Only needed for 2007, as it adds vertical tabs in whenever a formatting change occurs
        /// </summary>
        public static string htmlEncode(string htmlText)
        {
            StringBuilder sb = new StringBuilder();
            for (int curr = 0; curr < htmlText.Length; curr++)
            {
                char c = htmlText[curr];
                switch ((int)c)
                {
                    case 11: //vertical tab replaced with a line feed
                        sb.Append("\n");
                        break;
                    case 19: //replace the weird powerpoint apostrophe
                        sb.Append("'");
                        break;
                    case 9: //replace tabs with spaces
                        sb.Append(" ");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Fixes invalid characters that can appear in Microsoft Office documents
        /// </summary>
        public static string CleanHtmlStr(string aStr)
        {
            StringBuilder strBldr = new StringBuilder("");
            if (aStr != null)
            {
                for (int i = 0; i < aStr.Length; i++)
                {
                    switch (aStr[i])
                    {
                        case '<':
                            strBldr.Append("&lt;");
                            break;
                        case '>':
                            strBldr.Append("&gt;");
                            break;
                        case '"':
                            strBldr.Append("&quot;");
                            break;
                        case '\'':
                            strBldr.Append("&#39;");
                            break;
                        case '&':
                            strBldr.Append("&amp;");
                            break;
                        case '\n':
                            strBldr.Append("<br>\n");
                            break;
                        case '\r':
                            // Ignore Carriage Returns in formatted 
                            // input because the browsers tend to mess them up
                            break;
                        default:
                            int aVal = (int)aStr[i];
                            if (aVal < 32 || aVal > 126)
                            {
                                // Output the decimal value of all non-ascii characters
                                strBldr.Append("&#" + aVal.ToString() + ";");
                            }
                            else
                            {
                                // Leave the rest alone
                                strBldr.Append(aStr[i]);
                            }
                            break;
                    }
                }
            }
            return strBldr.ToString();
        }

        /// <summary>
        /// Always use Font.NameComplexScript if the text direction is right-to-left
        /// </summary>
        public static string getUsedFont(TextRange tr)
        {
            if (tr.ParagraphFormat.TextDirection == PpDirection.ppDirectionRightToLeft)
                return tr.Font.NameComplexScript;
            else
                return tr.Font.Name;
        }

        /// <summary>
        /// Format for embedding in mxml
        /// </summary>
        public static string getEmbedPath(string aPath)
        {
            return "@Embed(source='" + aPath + "')";
        }

        /// <summary>
        /// Write adjusted position of Shape.
        /// </summary>
        /// <param name="shape">Powerpoint Shape</param>
        /// <param name="writer">Flex XmlTextWriter</param>
        public static void writePosition(XmlWriter writer, Shape shape, double offX, double offY)
        {
            writePosition(writer, shape, false, offX, offY);
        }

        public static Point GetPosition(Shape shape)
        {
            Point p = getAdjustedPosition(shape);
            try
            {
                if (shape.Connector == MsoTriState.msoTrue)
                {
                    return GetConnectorPosition(shape, p.x, p.y);
                }
                else if (shape.Rotation == 0)
                {
                    return p; // No rotation
                }
                else
                {
                    return GetRotatedPosition(shape, p.x, p.y); // Rotated shape
                }
            }
            catch (System.Exception)
            {
                // Perhaps the shape isn't one that supports these properties.
                return new Point(shape.Left, shape.Top);
            }
        }

        /// <summary>
        /// Write adjusted position of Shape.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="shape">Powerpoint Shape</param>
        /// <param name="isConnector">Using connector?</param>
        /// <param name="offX"></param>
        /// <param name="offY"></param>
        /// <returns></returns>
        public static Point writePosition(XmlWriter writer, Shape shape, bool isConnector, double offX, double offY)
        {
            Point p = GetPosition(shape);
            Point unadjusted = p;

            logger.Debug("Writing position for shape type = " + shape.Type);

            if (shape.HasTable == MsoTriState.msoTrue)
            {
                if (pptVersion == "12.0") // powerpoint 2007
                {
                    p = p.subtract(new Point(12, 12));
                }
                else if (pptVersion == "14.0")
                {
                    // no adjustments necessary for ppt 2010
                }
                else // powerpoint 2003
                {
                    p = p.subtract(new Point(2, 1.125));
                }
            }

            if (shape.Type == MsoShapeType.msoTextBox && pptVersion == "12.0") 
            { 
                p = p.subtract(new Point(4,2));
            }

            writer.WriteAttributeString("x", XmlConvert.ToString(p.x + offX));
            writer.WriteAttributeString("y", XmlConvert.ToString(p.y + offY));

            if (shape.Rotation != 0 && !isConnector)
            {
                writer.WriteAttributeString("rotation", XmlConvert.ToString(shape.Rotation));
            }
            return unadjusted;
        }

        private static Point GetRotatedPosition(Shape shape, double shapeX, double shapeY)
        {
            logger.Info("Converting rotated shape: angle " + shape.Rotation + " position " + shapeX + ", " + shapeY
                + " size " + shape.Width + ", " + shape.Height);
            double phi = shape.Rotation * Math.PI / 180;
            logger.Info("in radians, is " + phi);
            Point p0 = new Point(shapeX, shapeY);
            Point pm = new Point(-shape.Width / 2 + shapeX - shape.Left, shape.Height / 2 + shape.Top - shapeY);
            Point rotated = pm.rotate(-phi);
            Point diff = rotated.subtract(pm);
            Point result = new Point(p0.x + diff.x, p0.y - diff.y);            
            
            return result;
        }

        private static double GetAdjustment(Shape shape, int index)
        {
            try
            {
                return shape.Adjustments[index];                
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private static Point GetConnectorPosition(Shape shape, double shapeX, double shapeY)
        {
            // Not likely to happen, but we'll trap it anyway
            float testRotate = shape.Rotation % 180;
            double xPos = shapeX;
            double yPos = shapeY;
            if (testRotate != 0)
            {
                // Special rotate logic when rotation is not N*180
                    //Approximate the center as a circle.
                    double xRadius = shape.Width / 2;
                    double yRadius = shape.Height / 2;
                    double xCenter = shapeX + xRadius;
                    double yCenter = shapeY + yRadius;
                    xPos = xCenter - yRadius;
                    yPos = yCenter - xRadius;
           }
            logger.Debug("Rotated connector position: " + xPos + " , " + yPos);

            double adjust1 = GetAdjustment(shape, 1);
            double adjust2 = GetAdjustment(shape, 2);
            double adjust3 = GetAdjustment(shape, 3);
            logger.Debug("Adjustments: " + adjust1 + " , " + adjust2 + " , " + adjust3);

            if (shape.ConnectorFormat.Type == MsoConnectorType.msoConnectorElbow || shape.ConnectorFormat.Type == MsoConnectorType.msoConnectorCurve)
            {
                logger.Debug("shape.Rotation = " + shape.Rotation);
                logger.Debug("shape.HorizontalFlip = " + shape.HorizontalFlip);
                logger.Debug("shape.VerticalFlip = " + shape.VerticalFlip);
                double leftAdj = 0;
                if (shape.Rotation == 0 || shape.Rotation == 180)
                {
                    bool inverted = false;
                    if (shape.Rotation == 180)
                    {
                        inverted = !inverted;
                    }
                    if (shape.HorizontalFlip == MsoTriState.msoTrue)
                    {
                        inverted = !inverted;
                    }

                    if (inverted)
                    {
                        leftAdj = Math.Min(0, Math.Min(1 - adjust1, 1 - adjust3));
                    }
                    else
                    {
                        leftAdj = Math.Min(0, Math.Min(adjust1, adjust3));
                    }
                    leftAdj *= shape.Width;
                }
                else
                {
                    bool inverted = false;
                    if (shape.Rotation == 270)
                    {
                        inverted = !inverted;
                    }
                    if (shape.VerticalFlip != MsoTriState.msoTrue)
                    {
                        inverted = !inverted;
                    }
                    if (inverted)
                    {
                        leftAdj = Math.Min(0, 1 - adjust2);
                    }
                    else
                    {
                        leftAdj = Math.Min(0, adjust2);
                    }
                    leftAdj *= shape.Height;
                }
                double topAdj = 0;
                if (shape.Rotation == 0 || shape.Rotation == 180)
                {
                    bool inverted = false;
                    if (shape.Rotation == 180)
                    {
                        inverted = !inverted;
                    }
                    if (shape.VerticalFlip == MsoTriState.msoTrue)
                    {
                        inverted = !inverted;
                    }
                    if (inverted)
                    {
                        topAdj = Math.Min(0, 1 - adjust2);
                    }
                    else
                    {
                        topAdj = Math.Min(0, adjust2);
                    }
                    topAdj *= shape.Height;
                }
                else
                {
                    bool inverted = false;
                    if (shape.Rotation == 270)
                    {
                        inverted = !inverted;
                    }
                    if (shape.HorizontalFlip == MsoTriState.msoTrue)
                    {
                        inverted = !inverted;
                    }
                    if (inverted)
                    {
                        topAdj = Math.Min(0, Math.Min(1 - adjust1, 1 - adjust3));
                    }
                    else
                    {
                        topAdj = Math.Min(0, Math.Min(adjust1, adjust3));
                    }
                    topAdj *= shape.Width;
                }
                logger.Debug("leftAdj = " + leftAdj);
                logger.Debug("topAdj = " + topAdj);
   
                xPos += leftAdj;
                yPos += topAdj;
            }

            logger.Debug("Final connector position: " + xPos + " , " + yPos);
            return new Point(xPos, yPos);
        }

        /// <summary>
        /// PowerPoint shape positions are based on the topleft corner of the shape boundaries.
        /// We have to adjust the xml positions according to the connector arrows.
        /// </summary>
        /// <param name="shape">Powerpoint Shape</param>
        /// <returns>return adjusted position of the powerpoint shape</returns>
        public static Point getAdjustedPosition(Shape shape)
        {
            //Adjust the video controller placeholder onto flash movie shape.
            if (shape.Type == MsoShapeType.msoPicture)
                try
                {
                    if (shape.Shadow.Size > 100) // for flv video
                    {
                        double x = shape.Left - 10;
                        if (x < 0)
                            x = 0;
                        double y = shape.Top - 10;
                        if (y < 0)
                            y = 0;
                        return new Point(x, y);
                    }
                }
                catch (System.Exception)
                {
                    // Perhaps the shape isn't one that supports these properties.
                    return new Point(shape.Left, shape.Top);
                }

            //For Connector and Line shape
            try
            {
                if (shape.Connector == MsoTriState.msoTrue || shape.Type == MsoShapeType.msoLine)
                {
                    return getArrowAdjustedPosition(shape);
                }
            }
            catch (System.Exception)
            {
                // Perhaps the shape isn't one that supports these properties.
                return new Point(shape.Left, shape.Top);
            }
            //For AutoShape and Callout
            if (shape.Type == MsoShapeType.msoAutoShape || shape.Type == MsoShapeType.msoCallout)
            {
                double x = shape.Left;
                double y = shape.Top;
                //adjust the left top corner positions with the 1/2 of line stroke thickness.
                if (shape.Line.Weight >= 1)
                {
                    double factor = 0.5;
                    //Correct the Connector shape vertices.
                    if (shape.Connector == MsoTriState.msoTrue && shape.ConnectorFormat.BeginConnected != MsoTriState.msoTrue && shape.ConnectorFormat.EndConnected != MsoTriState.msoTrue)
                        factor = 2.5;
                    x = x - shape.Line.Weight * factor;
                    y = y - shape.Line.Weight * factor;
                }
                logger.Info("Adjusted position: (" + x + ", " + y + ")");
                switch (shape.AutoShapeType)
                {
                    //a) Equal adjustments
                    case (MsoAutoShapeType.msoShapeRectangularCallout):
                    case (MsoAutoShapeType.msoShapeRoundedRectangularCallout):
                    case (MsoAutoShapeType.msoShapeOvalCallout):
                    case (MsoAutoShapeType.msoShapeCloudCallout):
                        float factor1 = (pptVersion == "12.0") ? 0.5f : 0f; // Shape adjustment changed between 2007 and 2003
                        float factor2 = (pptVersion == "12.0") ? 0.5f : 0f; // Shape adjustment changed between 2007 and 2003
                        return new Point(x + shape.Width * Math.Min(0, factor1 + shape.Adjustments[1]),
                        y + shape.Height * Math.Min(0, factor2 + shape.Adjustments[2]));

                    //b) Adjustments 1,3 and 2,4
                    case (MsoAutoShapeType.msoShapeLineCallout1):
                    case (MsoAutoShapeType.msoShapeLineCallout2):
                    case (MsoAutoShapeType.msoShapeLineCallout1AccentBar):
                    case (MsoAutoShapeType.msoShapeLineCallout2AccentBar):
                    case (MsoAutoShapeType.msoShapeLineCallout1NoBorder):
                    case (MsoAutoShapeType.msoShapeLineCallout2NoBorder):
                    case (MsoAutoShapeType.msoShapeLineCallout1BorderandAccentBar):
                    case (MsoAutoShapeType.msoShapeLineCallout2BorderandAccentBar):
                        
                        switch(pptVersion) 
                        {
                            case "12.0": // powerpoint 2007
                                return new Point(x + shape.Width * Math.Min(0, Math.Min(shape.Adjustments[2], shape.Adjustments[4])),
                                            y + shape.Height * Math.Min(0, Math.Min(shape.Adjustments[1], shape.Adjustments[3])));
                            default:
                                return new Point(x + shape.Width * Math.Min(0, Math.Min(shape.Adjustments[1], shape.Adjustments[3])),
                                            y + shape.Height * Math.Min(0, Math.Min(shape.Adjustments[2], shape.Adjustments[4])));
                        }

                    //c) Adjustments 1,3,5 and 2,4,6
                    case (MsoAutoShapeType.msoShapeLineCallout3):
                    case (MsoAutoShapeType.msoShapeLineCallout3AccentBar):
                    case (MsoAutoShapeType.msoShapeLineCallout3NoBorder):
                    case (MsoAutoShapeType.msoShapeLineCallout3BorderandAccentBar):
                        
                        switch(pptVersion)
                        {
                            case "12.0": // powerpoint 2007
                                return new Point(x + shape.Width * Math.Min(0, Math.Min(shape.Adjustments[2], Math.Min(shape.Adjustments[4], shape.Adjustments[6]))),
                                            y + shape.Height * Math.Min(0, Math.Min(shape.Adjustments[1], Math.Min(shape.Adjustments[3], shape.Adjustments[5]))));
                            default:
                                return new Point(x + shape.Width * Math.Min(0, Math.Min(shape.Adjustments[1], Math.Min(shape.Adjustments[3], shape.Adjustments[5]))),
                                            y + shape.Height * Math.Min(0, Math.Min(shape.Adjustments[2], Math.Min(shape.Adjustments[4], shape.Adjustments[6]))));
                        }

                    //d) Adjustments 1,3,5,7 and 2,4,6,8
                    case (MsoAutoShapeType.msoShapeLineCallout4):
                    case (MsoAutoShapeType.msoShapeLineCallout4AccentBar):
                    case (MsoAutoShapeType.msoShapeLineCallout4NoBorder):
                    case (MsoAutoShapeType.msoShapeLineCallout4BorderandAccentBar):
                        
                        switch (pptVersion)
                        {
                            case "12.0": // powerpoint 2007
                                return new Point(x + shape.Width * Math.Min(0, Math.Min(shape.Adjustments[2], Math.Min(shape.Adjustments[4], Math.Min(shape.Adjustments[6], shape.Adjustments[8])))),
                                            y + shape.Height * Math.Min(0, Math.Min(shape.Adjustments[1], Math.Min(shape.Adjustments[3], Math.Min(shape.Adjustments[5], shape.Adjustments[7])))));
                            default:
                                return new Point(x + shape.Width * Math.Min(0, Math.Min(shape.Adjustments[1], Math.Min(shape.Adjustments[3], Math.Min(shape.Adjustments[5], shape.Adjustments[7])))),
                                            y + shape.Height * Math.Min(0, Math.Min(shape.Adjustments[2], Math.Min(shape.Adjustments[4], Math.Min(shape.Adjustments[6], shape.Adjustments[8])))));
                        }

                    //Default: return 'as is'
                    default:
                        return new Point(x, y);
                }
            }
            return new Point(shape.Left, shape.Top);
        }

        /// <summary>
        /// PowerPoint shape positions are based on the upper-left corner of the shape 
        /// boundaries. We have to adjust the xml positions according to the arrowhead 
        /// style in here.
        /// </summary>
        /// <param name="shape">Powerpoint Shape</param>
        /// <returns>return adjusted position of the powerpoint shape</returns>
        private static Point getArrowAdjustedPosition(Shape shape)
        {
            double top = shape.Top;
            double left = shape.Left;
            int topAdjust = 0;
            int leftAdjust = 0;
            
            if (shape.Line.BeginArrowheadStyle != MsoArrowheadStyle.msoArrowheadNone
                || shape.Line.EndArrowheadStyle != MsoArrowheadStyle.msoArrowheadNone && !shape.Name.Contains("Elbow Connector") && !shape.Name.Contains("Curved Connector"))
            {
                MsoArrowheadStyle arrowhead = shape.Line.BeginArrowheadStyle != MsoArrowheadStyle.msoArrowheadNone ?
                            shape.Line.BeginArrowheadStyle : shape.Line.EndArrowheadStyle;
                switch (arrowhead)
                {
                    case MsoArrowheadStyle.msoArrowheadDiamond:
                    case MsoArrowheadStyle.msoArrowheadOval:
                        leftAdjust = (pptVersion == "12.0") ? 2 : 4;
                        topAdjust = (pptVersion == "12.0") ? 2 : 4;
                        break;
                    case MsoArrowheadStyle.msoArrowheadOpen:
                    case MsoArrowheadStyle.msoArrowheadStealth:
                    case MsoArrowheadStyle.msoArrowheadTriangle:
                        leftAdjust = (pptVersion == "12.0") ? 6 : 4;
                        topAdjust = (pptVersion == "12.0") ? 6 : 4;
                        break;
                    default: break;
                }
            }
            if (shape.Name.Contains("Straight"))
            {
                if (shape.Rotation == 0 && shape.VerticalFlip == MsoTriState.msoTrue
                    || shape.Rotation == 90 && shape.VerticalFlip == MsoTriState.msoTrue)
                {
                    if (shape.Line.BeginArrowheadStyle != MsoArrowheadStyle.msoArrowheadNone)
                    {
                        left -= leftAdjust;
                    }
                    if (shape.Line.EndArrowheadStyle != MsoArrowheadStyle.msoArrowheadNone)
                    {
                        top -= topAdjust;
                    }
                    //PPT connector shapes may have zero height, which needs to be treated as arrows pointing east or west
                    //otherwise, the connector will be vertical instead of horizontal.
                    if (Math.Floor(shape.Height) == 0 && pptVersion == "12.0" && shape.Line.BeginArrowheadStyle == MsoArrowheadStyle.msoArrowheadNone)
                    {
                        left -= leftAdjust;
                    }
                }
                if (shape.Rotation == 0 && shape.VerticalFlip == MsoTriState.msoFalse
                    || shape.Rotation == 270 && shape.HorizontalFlip == MsoTriState.msoTrue)
                {
                    if (shape.Line.BeginArrowheadStyle != MsoArrowheadStyle.msoArrowheadNone)
                    {
                        left -= leftAdjust;
                        top -= topAdjust;
                    }
                    //PPT connector shapes may have zero height, which needs to be treated as arrows pointing east or west
                    //otherwise, the connector will be vertical instead of horizontal.
                    if (Math.Floor(shape.Height) == 0 && shape.Line.BeginArrowheadStyle == MsoArrowheadStyle.msoArrowheadNone)
                    {
                        top -= topAdjust;
                    }
                }
                if (shape.Rotation == 90 && shape.VerticalFlip == MsoTriState.msoFalse
                    || shape.Rotation == 180 && shape.VerticalFlip == MsoTriState.msoTrue)
                {
                    if (shape.Line.BeginArrowheadStyle != MsoArrowheadStyle.msoArrowheadNone)
                    {
                        top -= topAdjust;
                    }
                    if (shape.Line.EndArrowheadStyle != MsoArrowheadStyle.msoArrowheadNone)
                    {
                        left -= leftAdjust;
                    }
                    //PPT connector shapes may have zero height, which needs to be treated as arrows pointing east or west
                    //otherwise, the connector will be vertical instead of horizontal.
                    if (Math.Floor(shape.Height) == 0 && shape.Line.EndArrowheadStyle == MsoArrowheadStyle.msoArrowheadNone)
                    {
                        left -= leftAdjust;
                    }
                }
                if (shape.Rotation == 180 && shape.VerticalFlip == MsoTriState.msoFalse
                    || shape.Rotation == 270 && shape.VerticalFlip == MsoTriState.msoTrue)
                {
                    if (shape.Line.EndArrowheadStyle != MsoArrowheadStyle.msoArrowheadNone)
                    {
                        left -= leftAdjust;
                        top -= topAdjust;
                    }
                    //PPT connector shapes may have zero height, which needs to be treated as arrows pointing east or west
                    //otherwise, the connector will be vertical instead of horizontal.
                    if (Math.Floor(shape.Height) == 0 && shape.Line.EndArrowheadStyle == MsoArrowheadStyle.msoArrowheadNone)
                    {
                        top -= topAdjust;
                    }
                }
            }
            if (shape.Name.Contains("Elbow Connector") || shape.Name.Contains("Curved Connector"))
            {
                top -= topAdjust;
                left -= leftAdjust;
            }
            return new Point(left, top);
        }

        /// <summary>Replaces @font-face declarations with the referenced font alias.</summary>
        /// <returns>A string containing the adapted input.</returns>		
        public static string InjectEmbeddedFonts(string strContent)
        {
            // Load the text content and make it a virtual XML document
            XmlDocument docProcessed = new XmlDocument();
            docProcessed.PreserveWhitespace = true;
            docProcessed.InnerXml = "<CORAL_ROOT>" + escapeAmpersands(strContent) + "</CORAL_ROOT>";

            // Grab the list of font elements from the document
            XmlNodeList fonts = docProcessed.GetElementsByTagName("FONT");

            // Iterate over all font elements defined in the fragment
            for (int i = 0; i < fonts.Count; i++)
            {
                // Set a working reference to the fragment's clone
                XmlNode fontClone = fonts.Item(i).Clone();
                if (fontClone.Attributes.GetNamedItem("FACE") != null)
                {
                    // Remove any embedded font declarations and
                    // replace with real font alias else sub-subscripts
                    // will fail to render properly.
                    XmlNodeList nl = fontClone.ChildNodes;
                    for (int j = nl.Count - 1; j >= 0; j--)
                    {
                        XmlNode node = nl.Item(j);
                        if (node.Name == "FONT" && node.Attributes.GetNamedItem("FACE") != null)
                        {
                            fontClone.RemoveChild(node);
                        }
                    }

                    // Now yield a block with not much stuff in it
                    if (fontClone.InnerText != null || fontClone.InnerText.Length > 0)
                    {
                        XmlDocument tempFrag = new XmlDocument();
                        tempFrag.InnerXml = "<TEMP_CORAL_ROOT>" + fontClone.InnerText + "</TEMP_CORAL_ROOT>";

                        // Make sure to catch any clever Powerpoint bullet characters that may be in the copy and need to support '•'
						string fontAlias = FontTracker.getFontAlias(fontClone.Attributes.GetNamedItem("FACE").Value, false, false, tempFrag.InnerText + Char.ConvertFromUtf32(8226), FontTracker.EmbeddingRegion.RTE);

                        // Replace the original node's face with the font alias
                        fonts.Item(i).Attributes.GetNamedItem("FACE").Value = fontAlias;
                    }
                }
            }

            // Return the string that has been adapted
            return unescapeAmpersands(docProcessed.GetElementsByTagName("CORAL_ROOT")[0].InnerXml);
        }

        // Revised 2008-07-23 to address strict XML parser
        private static string escapeAmpersands(string text) 
        {
            return text.Replace("&", "&amp;");
        }

        // Revised 2008-07-23 to address strict XML parser
        private static string unescapeAmpersands(string text)
        {
            return text.Replace("&amp;", "&");
        }

        // For the new domain model of a shape which extracts the
        // XML content to generate a SWF
        public static string extractText(Shape shape)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                if (shape.HasTable == MsoTriState.msoTrue)
                {
                    logger.Info("Extracting from table");
                    Table table = shape.Table;
                    for (int r = 1; r <= table.Rows.Count; r++)
                    {
                        for (int c = 1; c <= table.Columns.Count; c++)
                        {
                            logger.Info("extracting cell " + r + " " + c);
                            sb.Append(extractText(table.Cell(r, c).Shape));
                        }
                    }
                }
                else if (pptVersion != "12.0" && shape.HasDiagram == MsoTriState.msoTrue)
                {
                    for (int i = 1; i <= shape.Diagram.Nodes.Count; i = i + 1)
                    {
                        logger.Info("extracting diagram node " + i);
                        sb.Append(extractText(shape.Diagram.Nodes[i].Shape));
                    }
                }
                else if (shape.HasTextFrame == MsoTriState.msoTrue
                        && shape.TextFrame.HasText == MsoTriState.msoTrue)
                {
                    string shapeText = Regex.Replace(htmlEncode(shape.TextFrame.TextRange.Text), @"\s+", " ");
                    logger.Info("Shape contains text: " + shapeText);
                    sb.Append(shapeText).Append(" ");
                }
                sb = sb.Replace(Char.ConvertFromUtf32(8212), "--");
                sb = sb.Replace(Char.ConvertFromUtf32(8211), "-");
                sb = sb.Replace(Char.ConvertFromUtf32(8220), "\"");
                sb = sb.Replace(Char.ConvertFromUtf32(8221), "\"");
                sb = sb.Replace(Char.ConvertFromUtf32(8216), "'");
                sb = sb.Replace(Char.ConvertFromUtf32(8230), "...");
                sb = sb.Replace(Char.ConvertFromUtf32(8217), "'");
            }
            catch (Exception)
            {
                //Ignore
            }

            return sb.ToString();
        }

        /// <summary>
        /// Convenience method that creates a duplicate of a PowerPoint shape and deletes
        /// its text, maintaining all sizing properties.  This is because our converter
        /// draws its own text into the frame, and offsets may appear if the PowerPoint
        /// shape retains its own text.
        ///
        /// Returns a copy of the shape if suitable for conversion, otherwise returns null.
        /// </summary>
        /// <param name="shape">PowerPoint Shape</param>
        public static Microsoft.Office.Interop.PowerPoint.Shape CreateTextlessDupe(Microsoft.Office.Interop.PowerPoint.Shape shape)
        {
            if (shape.Width < 1 || shape.Height < 1) return null;

            Microsoft.Office.Interop.PowerPoint.ShapeRange controlDupe = shape.Duplicate();
            Microsoft.Office.Interop.PowerPoint.Shape controlDupeShape = controlDupe[1];

            if (shape.TextFrame.HasText == MsoTriState.msoTrue
                && controlDupeShape.TextFrame.TextRange.Text.Length > 0)
            {
                float controlDupeHeight = controlDupeShape.Height;
                float controlDupeWidth = controlDupeShape.Width;
                controlDupeShape.TextFrame.DeleteText();
                controlDupeShape.Height = controlDupeHeight;
                controlDupeShape.Width = controlDupeWidth;
            }

            controlDupeShape.Left = shape.Left;
            controlDupeShape.Top = shape.Top;

            return controlDupeShape;
        }
    }
}
