/*
 * Turns an embedded Shockwave Flash object into an MXML Application that plays its movie file.
 * addShape first rejects a file that lacks a .swf or .flv extension or does not exist; it logs the
 * reason and writes nothing. Otherwise it writes the Application root and an inner bordered Canvas
 * inset by the border width. Inside that goes either an SWFLoader or a VideoDisplay, whose source
 * is a copy of the movie in the output's data\swf folder. FLV files also get a script block and a
 * hover control bar with a play/pause button and a seek slider, all bound to ids built from the
 * shape id.
 */
using System;
using System.Xml;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;
using log4net;
using ppt2swf;
using ppt2swf.utils;
using System.IO;
using ShockwaveFlashObjects;

namespace ppt2swf.shapes {
    class FlashMovieShape : FlashShape {

        public static readonly ILog logger = LogManager.GetLogger(typeof(FlashMovieShape));
        /// <summary>
        /// Application folder that the control-bar icon paths are built from. It is joined to a
        /// relative path with no separator added, so it is expected to end with one.
        /// </summary>
        private String AppPath;

        public FlashMovieShape(XmlWriter writer, Shape shape, String outDir, string appPath) : base(writer, shape, outDir) {
            AppPath = appPath;
        }

        public override void addShape() {
            // The OLE object's Movie property is the source file path on which every check, copy
            // and element choice below is based.
            ShockwaveFlash ole = (ShockwaveFlash)shape.OLEFormat.Object;
            if (!checkIfFileIsSWFOrFLV(ole.Movie)) {
                logger.Info("File " + ole.Movie + " does not end in '.swf' or '.flv'.");
                return;
            }
            if (!checkIfFileExists(ole.Movie)) {
                logger.Info("File " + ole.Movie + " cannot be found.");
                return;
            }

            // The inner Canvas is inset by the border on every side. A 200 x 100 shape yields a
            // 198 x 98 canvas at x = 1, y = 1, leaving room for its 1-point border.
            float borderThickness = 1;
            float twiceBorderThickness = 2 * borderThickness;

            float myWidth = shape.Width - twiceBorderThickness;
            float myHeight = shape.Height - twiceBorderThickness;

			// The Application root declares the mx, jv and belmevel prefixes and keeps the shape's
			// full size, with both scroll policies turned off.
			writer.WriteStartElement("mx", "Application", "http://www.adobe.com/2006/mxml");
            writer.WriteAttributeString("xmlns", "mx", null, "http://www.adobe.com/2006/mxml");
            writer.WriteAttributeString("xmlns", "jv", null, "coral.effects.*");
            writer.WriteAttributeString("xmlns", "belmevel", null, "belmevel.*");
            writer.WriteAttributeString("layout", "absolute");
            writer.WriteAttributeString("width", shape.Width.ToString());
            writer.WriteAttributeString("height", shape.Height.ToString());

            Ppt2SwfUtils.writePosition(writer, shape, 0, 0);
            writer.WriteAttributeString("verticalScrollPolicy", "off");
            writer.WriteAttributeString("horizontalScrollPolicy", "off");
            // The background color is read as a decimal integer and kept only if it lies between 0
            // and 16777215, the range of a 24-bit RGB value (0xFFFFFF). Any other value falls back
            // to white.
            String bgColor = ole.BackgroundColor.ToString();
            int bgInt = Int32.Parse(bgColor);
            if (!String.IsNullOrEmpty(bgColor) && bgInt >= 0 && bgInt <= 16777215) {
                writer.WriteAttributeString("backgroundColor", bgColor);
            } else {
                writer.WriteAttributeString("backgroundColor", "0xFFFFFF");
            }

            writer.WriteStartElement("Canvas", "http://www.adobe.com/2006/mxml");
            writer.WriteAttributeString("x", borderThickness.ToString());
            writer.WriteAttributeString("y", borderThickness.ToString());
            writer.WriteAttributeString("width", myWidth.ToString());
            writer.WriteAttributeString("height", myHeight.ToString());
            writer.WriteAttributeString("id", GetShapeId());
            writer.WriteAttributeString("verticalScrollPolicy", "off");
            writer.WriteAttributeString("horizontalScrollPolicy", "off");
            writer.WriteAttributeString("borderColor", "0x000000");
            writer.WriteAttributeString("borderThickness", borderThickness.ToString());
            writer.WriteAttributeString("borderStyle", "solid");

            // One of these branches is always taken, because addShape has already returned for any
            // file that is neither .swf nor .flv. The attributes that follow go on whichever
            // element was started.
            if (isSWF(ole.Movie)) {
                writer.WriteStartElement("SWFLoader", "http://www.adobe.com/2006/mxml"); //For the SWFLoader and VideoDisplay the 'source' element only accepts relative, and not absolute, paths.
                writer.WriteAttributeString("source", getMoviePath(ole.Movie));
                writer.WriteAttributeString("autoLoad", "false");
            } else if (isFLV(ole.Movie)) {
                writer.WriteStartElement("VideoDisplay", "http://www.adobe.com/2006/mxml");
                writer.WriteAttributeString("source", getLiveVideoPath(ole.Movie));
                // The playhead binding moves the seek slider written by insertVideoControlScript,
                // so the slider follows playback.
                writer.WriteAttributeString("playheadUpdate", "{seekbar_" + GetShapeId() + ".value=swf_" + GetShapeId() + ".playheadTime}");
            }

            // The loader's id, swf_ plus the shape id, is what the control bar's bindings and
            // handlers refer to.
            writer.WriteAttributeString("id", "swf_" + GetShapeId());
            writer.WriteAttributeString("width", myWidth.ToString());
            writer.WriteAttributeString("height", myHeight.ToString());
            writer.WriteAttributeString("maintainAspectRatio", "false");

            // A shape that starts hidden keeps its Canvas and border, but its loader is written
            // with visible=false.
            if (isHidden()) {
                writer.WriteAttributeString("visible", "false");
            }

            writer.WriteEndElement();


            // The control bar is written after the loader has closed, so it becomes a sibling of
            // the loader inside the same Canvas.
            if (isFLV(ole.Movie)) {
                insertVideoControlScript();
            }

			// Closes the inner Canvas, then the Application root.
			writer.WriteEndElement();
            writer.WriteEndElement();
        }


        /// <summary>
        /// Copies the movie into the data\swf folder under a name from PptConverter and returns
        /// only that bare name, the relative path the loader's source needs. File.Copy without
        /// overwrite throws IOException when the target already exists, so each generated name must
        /// be new.
        /// </summary>
        private String getMoviePath(String swfFilePath) {
            String filename = PptConverter.getFlashMovieFilename();
            File.Copy(swfFilePath, swfDir + "\\data\\swf\\" + filename);
            return filename;
        }
        /// <summary>
        /// Works like getMoviePath but takes its name from the generator used for FLV video.
        /// </summary>
        private String getLiveVideoPath(String swfFilePath) {
            String filename = PptConverter.getFlashLiveVideoFilename();
            File.Copy(swfFilePath, swfDir + "\\data\\swf\\" + filename);
            return filename;
        }

        private bool checkIfFileExists(String aPath) {
            return File.Exists(aPath);
        }

        private bool isSWF(String filename) {
            return getExtensionName(filename).ToLower().Equals(".swf");
        }
        private bool isFLV(String filename) {
            return getExtensionName(filename).ToLower().Equals(".flv");
        }

        private bool checkIfFileIsSWFOrFLV(String filename) {
            return isSWF(filename) || isFLV(filename);
        }

        /// <summary>
        /// Returns the last four characters, e.g. ".swf" for "clip.swf". Names shorter than four
        /// characters give an empty string, which neither isSWF nor isFLV accepts. Callers
        /// lower-case the result, so ".SWF" also matches.
        /// </summary>
        private String getExtensionName(String filename) {
            if (filename.Length < 4) {
                return String.Empty;
            }
            return filename.Substring(filename.Length - 4, 4);
        }

        /// <summary>
        /// Writes the FLV controls: a script declaring the two embedded icon classes and a playing
        /// flag, then a transparent control Canvas holding a play/pause Button and an HSlider for
        /// seeking. Every id and variable is suffixed with the shape id, so several videos in one
        /// output do not clash.
        /// </summary>
        private void insertVideoControlScript() {
            //ID STUFF
            String myShapeId = GetShapeId();
            String canvasId = "controlCanvas_" + GetShapeId();
            String swfId = "swf_" + GetShapeId();
            String buttonId = "button_" + GetShapeId();
            String seekBarId = "seekbar_" + GetShapeId();
            String isPlayingVar = "isPlaying" + GetShapeId();

            // Backslashes become forward slashes in both the application path and the relative
            // image path, so Images\flv_play.png is appended as Images/flv_play.png.
            String playButtonIconPath = AppPath.Replace("\\", "/") + @"Images\flv_play.png".Replace("\\", "/");
            String pauseButtonIconPath = AppPath.Replace("\\", "/") + @"Images\flv_pause.png".Replace("\\", "/");
            String playIconVar = "play_" + GetShapeId();
            String pauseIconVar = "pause_" + GetShapeId();

            writer.WriteStartElement("Script", "http://www.adobe.com/2006/mxml");
            // The isPlaying flag starts true; the slider's thumb-press handler overwrites it each
            // time the thumb is pressed.
            writer.WriteCData("[Embed(source='" + playButtonIconPath + "')][Bindable]public var " + playIconVar + ":Class;" + 
                "[Embed(source='" + pauseButtonIconPath + "')][Bindable]public var " + pauseIconVar + ":Class;" +
                "private var " + isPlayingVar + ":Boolean = true;");
            writer.WriteEndElement();

            // CANVAS STUFF
            writer.WriteStartElement("Canvas", "http://www.adobe.com/2006/mxml");
            writer.WriteAttributeString("id", canvasId);
            // The bar sits 21 points above the bottom of the shape's Canvas and is 25 high, so it
            // reaches 4 points past that edge. Its x and width follow the loader's.
            writer.WriteAttributeString("y", "{"+myShapeId+".height - 21}");
            writer.WriteAttributeString("x", "{" + swfId + ".x}");
            writer.WriteAttributeString("width", "{" + swfId + ".width}");
            writer.WriteAttributeString("height", "25");
            writer.WriteAttributeString("backgroundAlpha", "0");
            // Hovering over the bar raises the button and slider alpha to 1, and leaving drops it
            // back to 0, so the controls show only under the mouse.
            writer.WriteAttributeString("mouseOver", "{" + buttonId + ".alpha=1;" + seekBarId + ".alpha=1}");
            writer.WriteAttributeString("mouseOut", "{" + buttonId + ".alpha=0;" + seekBarId + ".alpha=0}");
            // The bar is visible only when it is wider than 45 and the loader is taller than 45,
            // so very small videos get no controls.
            writer.WriteAttributeString("visible", "{" + canvasId + ".width>45?(" + swfId + ".height>45?true:false):false}");

            // PLAY/PAUSE BUTTON
            writer.WriteStartElement("Button", "http://www.adobe.com/2006/mxml");
            writer.WriteAttributeString("id", buttonId);
            writer.WriteAttributeString("x", "5");
            writer.WriteAttributeString("y", "2");
            writer.WriteAttributeString("alpha", "0");
            writer.WriteAttributeString("height", "18");
            writer.WriteAttributeString("width", "22");
            writer.WriteAttributeString("focusEnabled", "false"); 
            writer.WriteAttributeString("textAlign", "center");
            // While the video plays, the button shows the pause icon, otherwise the play icon. A
            // click calls pause() or play() depending on the current state.
            writer.WriteAttributeString("icon", "{" + swfId + ".playing?" + pauseIconVar + ":" + playIconVar + "}"); 
            writer.WriteAttributeString("click", swfId + ".playing?" + swfId + ".pause():" + swfId + ".play()");

            writer.WriteEndElement();

            // SEEK BUTTON
            writer.WriteStartElement("HSlider", "http://www.adobe.com/2006/mxml");
            writer.WriteAttributeString("id", seekBarId);
            // With the button at x 5 and 22 wide, the slider starts at x 32 and y 8. Its width
            // runs to 5 points short of the bar's right edge, e.g. 300 - 5 - 32 = 263 on a
            // 300-wide bar.
            writer.WriteAttributeString("x", "{" + buttonId + ".x + " + buttonId + ".width + 5}");
            writer.WriteAttributeString("y", "{" + buttonId + ".y + 6}");
            writer.WriteAttributeString("width", "{" + canvasId + ".width - 5 - " + seekBarId + ".x}");
            writer.WriteAttributeString("height", "{" + buttonId + ".y}");
            writer.WriteAttributeString("alpha", "0");
            writer.WriteAttributeString("focusEnabled", "false");
            writer.WriteAttributeString("tabEnabled", "false");
            writer.WriteAttributeString("tabChildren", "false");
            // A click sets stage.focus to null so the slider does not keep keyboard focus.
            writer.WriteAttributeString("click", "{stage.focus=null}");
            writer.WriteAttributeString("minimum", "0");
            // The slider spans 0 to the video's totalTime, and each change sets playheadTime to
            // the slider's value.
            writer.WriteAttributeString("maximum", "{" + swfId + ".totalTime}");
            writer.WriteAttributeString("allowTrackClick", "true");
            writer.WriteAttributeString("change", "{" + swfId + ".playheadTime = " + seekBarId + ".value}");
            // Pressing the thumb records whether the video was playing and then pauses it.
            // Releasing resumes playback only if it was playing, so seeking leaves the play state
            // as it was.
            writer.WriteAttributeString("thumbPress", "{" + swfId + ".playing?" + isPlayingVar + "=true:"+isPlayingVar+"=false; " + swfId + ".pause();}");
            writer.WriteAttributeString("thumbRelease", "{" + isPlayingVar + "?" + swfId + ".play():" + swfId + ".pause();}");
            writer.WriteAttributeString("showTrackHighlight", "true");
            writer.WriteAttributeString("showDataTip", "false");

            writer.WriteEndElement();

            writer.WriteEndElement();
        }
    }
}
