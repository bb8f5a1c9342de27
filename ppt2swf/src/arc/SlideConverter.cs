/*
 * Turns one PowerPoint slide into an MXML application file under the output's data\swf folder.
 * WriteToMxmlFile drives the run: it gathers the master shapes, then uses a temporary duplicate of
 * the slide to map effects to shapes and to export a background JPG with every shape deleted and
 * visible master shapes hidden. It then writes the root Application and mainCanvas, each visible
 * slide shape and each visible wrapped master shape, followed by the watermark, effects and script
 * blocks. AddNarration can first insert an audio shape and a play effect into the real slide.
 * hasNarration and resetFirstTrigger carry that state until ClearNarration undoes it when writing
 * ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ppt2swf.arc.shapes;
using ppt2swf.utils;
using log4net;
using System.Xml;
using System.Drawing.Imaging;
using Shape = Microsoft.Office.Interop.PowerPoint.Shape;
using Microsoft.Office.Interop.PowerPoint;
using System.Linq;


namespace ppt2swf.arc
{
	public class SlideConverter
	{
        /// <summary>
        /// Name given to the inserted narration media shape; ClearNarration looks the shape up by
        /// this name.
        /// </summary>
        public static string CORAL_NARRATION = "CoralNarrationShape";
		
		/// <summary>
		/// Shared by the XmlWriter that WriteToMxmlFile creates; the constructor turns on
		/// four-space indentation.
		/// </summary>
		XmlWriterSettings settings = new XmlWriterSettings();
		/// <summary>
		/// Filled in WriteToMxmlFile from EffectConverter.GetHiddenObjects and passed along with
		/// each slide shape as it is written.
		/// </summary>
		private ArrayList hiddenObjectsList;
		
		private Slide slide;
		/// <summary>
		/// Slide size taken from the presentation's page setup. It sets the background export size
		/// and is written as literal numbers into the autoResize script.
		/// </summary>
		private float width;
		private float height;
		private string outDir;
		/// <summary>
		/// Set by AddNarration and passed to EffectConverter. It is cleared by ClearNarration,
		/// which WriteToMxmlFile calls in its finally block.
		/// </summary>
		private bool hasNarration = false;
        /// <summary>
        /// True when AddNarration changed the original first effect from after-previous to
        /// with-previous, so that ClearNarration can change it back.
        /// </summary>
        private bool resetFirstTrigger = false;
		public bool SearchEnabled = true;
		/// <summary>
		/// Set from EffectConverter.TotalDuration when the effects are written; null until a slide
		/// has been written.
		/// </summary>
		public string duration;
		private string backgroundImage;
        /// <summary>
        /// Compared exactly with Constants.PPT2007 in GetMasterShapes; this default equals that
        /// constant.
        /// </summary>
        public string PptVersion = "12.0";
		private XmlDocument globalSettings;
		/// <summary>
		/// Built while the duplicate slide still exists, then reused for the hidden-object list and
		/// for effect writing.
		/// </summary>
		private Dictionary<int, Shape> effectShapeMap;

        /// <summary>
        /// When true, EndApplication saves the product logo into the output folder and overlays it
        /// at half opacity.
        /// </summary>
        public bool ShowWatermark;

		//A global settings XML
		public SlideConverter(XmlDocument globalDoc)
		{
			globalSettings = globalDoc;
			settings.Indent = true;
			settings.IndentChars = "    ";
		}

        /// <summary>
        /// The slide AddNarration adds the narration to, before WriteToMxmlFile.
        /// </summary>
        public Slide Slide
        {
            set { slide = value; }
        }

        public string WriteToMxmlFile(Slide slideToPublish, string outputDir)
        {
            // 1. init, alloc resources
            outDir = outputDir;
            slide = slideToPublish;
            Presentation pres = (Presentation)slide.Parent;
            width = pres.PageSetup.SlideWidth;
            height = pres.PageSetup.SlideHeight;
            // Example: slide ID 42 with outputDir C:\out gives C:\out\data\swf\slide00042.mxml.
            // PadLeft only pads, so an ID longer than five digits keeps all its digits.
            string fileName = outDir + "\\data\\swf\\slide" + slide.SlideID.ToString().PadLeft(5, '0') + ".mxml";

            List<Shape> masterShapes = GetMasterShapes(slide);
            // Duplicate slide to be deleted, keeping original slide intact.
            Slide duplicateSlide = slide.Duplicate()[1];
            // The mapping must be built while both slides exist. The finally block deletes the
            // duplicate even if mapping or export throws, so the copy never stays in the
            // presentation.
            try
            {
                effectShapeMap = EffectConverter.GetEffectShapeMapping(slide, duplicateSlide);

                backgroundImage = exportBackground(duplicateSlide, masterShapes);
            }
            finally
            {
                duplicateSlide.Delete();
            }

            // Runs after the duplicate is gone and uses only the original slide and the map.
            hiddenObjectsList = EffectConverter.GetHiddenObjects(slide, effectShapeMap);

            // 2. write document
            XmlWriter writer = XmlWriter.Create(fileName, settings);
            // The finally block removes the inserted narration and closes the writer even if
            // writing a shape throws.
            try
            {

                StartApplication(writer);
                StartMainCanvas(writer);


                // 3. write shapes
                ShapeFactory shapeFactory = new ShapeFactory();
                shapeFactory.TempDir = outDir;
                shapeFactory.IdPrefix = slide.SlideID.ToString();
                // Slide shapes carry the ids the effects target, hidden until their entrance effect
                foreach (Shape shape in slide.Shapes)
                {
                    // Shapes whose Visible is anything other than msoTrue are left out of the
                    // MXML.
                    if (shape.Visible == Microsoft.Office.Core.MsoTriState.msoTrue)
                    {
                        Ppt2SwfUtils.addShapeToSwf(writer, shape, outDir, false, hiddenObjectsList, null);
                    }
                }

                // Write shapes in slide master
                foreach (Shape masterShape in masterShapes)
                {
                    // A null wrapper, or one that reports itself not visible, is skipped.
                    IShape masterShapeWrapper = shapeFactory.WrapMasterShape(masterShape, slide);
                    if (masterShapeWrapper != null && masterShapeWrapper.Visible)
                    {
                        masterShapeWrapper.WriteMxml(writer);
                    }
                }

                // The canvas closes first, so the watermark, effects and scripts written by
                // EndApplication become children of Application rather than of mainCanvas.
                EndMainCanvas(writer);
                EndApplication(writer);
            }
            finally
            {
                if(hasNarration)
                    ClearNarration();
                writer.Close();
            }
            return fileName;
        }

		private void StartApplication(XmlWriter writer)
		{
            // The root element plus explicit xmlns attributes for all three prefixes declare them
            // once, so the nested mx, jv and belmevel elements resolve.
            writer.WriteStartElement(Constants.PREFIX_MX, "Application", Constants.NAMESPACE_MX);
			writer.WriteAttributeString("xmlns", Constants.PREFIX_MX, null, Constants.NAMESPACE_MX);
			writer.WriteAttributeString("xmlns", Constants.PREFIX_JV, null, Constants.NAMESPACE_JV);
			writer.WriteAttributeString("xmlns", Constants.PREFIX_BELMEVEL, null, Constants.NAMESPACE_BELMEVEL);
			writer.WriteAttributeString("layout", "absolute");
			// autoResize is the function written by AddResizeFunction. It runs on resize and again
			// when mainCanvas finishes creation.
			writer.WriteAttributeString("resize", "autoResize();");
			writer.WriteAttributeString("verticalScrollPolicy", "off");
			writer.WriteAttributeString("horizontalScrollPolicy", "off");
		}

		private void EndApplication(XmlWriter writer)
		{
            if (ShowWatermark)
            {
                AddWatermark(writer, CreateWatermark());
            }

			AddEffects(writer);

			AddResizeFunction(writer);
			AddPlayerIntegration(writer);
            AddVolumeControlIntegration(writer);
			AddCalloutScript(writer);

			writer.WriteEndElement();
		}

		private void StartMainCanvas(XmlWriter writer)
		{
            writer.WriteStartElement(Constants.PREFIX_MX, "Canvas", Constants.NAMESPACE_MX);
			writer.WriteAttributeString("id", "mainCanvas");
			writer.WriteAttributeString("width", "100%");
			writer.WriteAttributeString("height", "100%");
			writer.WriteAttributeString("creationComplete", "autoResize();");
			writer.WriteAttributeString("verticalScrollPolicy", "off");
			writer.WriteAttributeString("horizontalScrollPolicy", "off");
			// The background is the first child of mainCanvas, so every shape written later draws
			// above it. backgroundImage must already hold the exported file name.
			AddBackground(writer);
		}

		public void AddBackground(XmlWriter writer)
		{
			writer.WriteStartElement("jv", "Image", "coral.effects.*");
			writer.WriteAttributeString("width", "100%");
			writer.WriteAttributeString("height", "100%");
			// The path climbs two levels from data\swf, where the MXML lives, to outDir, where
			// exportBackground saved the JPG; for example, 42_bg.jpg becomes
			// @Embed(source='../../42_bg.jpg').
			writer.WriteAttributeString("source", "@Embed(source='../../" + backgroundImage + "')");
            writer.WriteEndElement();
		}

		private void EndMainCanvas(XmlWriter writer)
		{
			writer.WriteEndElement();
		}
		
		private void AddResizeFunction(XmlWriter writer)
		{
			writer.WriteStartElement(Constants.PREFIX_MX, "Script", Constants.NAMESPACE_MX);
			// Scales mainCanvas uniformly to fit the window: a relatively wider window is limited
			// by height, otherwise by width. Example: a 720x540 slide in a 1440x810 window has an
			// aspect ratio of 1.78 against 1.33, so the scale is 810/540 = 1.5.
			writer.WriteCData("private function autoResize():void { if (mainCanvas==null) return; " +
				"var origAspectRatio:Number = " + width + "/" + height + "; " +
				"var currAspectRatio:Number = width/height; " +
			    "var newScale:Number = 0; " +
				"if (currAspectRatio > origAspectRatio) newScale = height/" + height +"; " +
				"else newScale = width/" + width +"; " +
				"mainCanvas.scaleX = newScale; mainCanvas.scaleY = newScale; } ");
			writer.WriteEndElement();
		}

		private void AddPlayerIntegration(XmlWriter writer) {
			writer.WriteStartElement(Constants.PREFIX_MX, "Script", Constants.NAMESPACE_MX);
			// play resumes the effects if they already report playing and starts them otherwise;
			// pause acts only while they report playing. Both do nothing when effects is null.
			writer.WriteCData("public var isPlaying:Boolean = true; " +
								"public function play():void { " +
								  "if (effects) { " +
									"if (effects.isPlaying) effects.resume(); " +
									"else effects.play(); " + 
									"isPlaying = true; " +
								  "}" +
								"}" +
								"public function pause():void { " +
								  "if (effects) { " +
									"if (effects.isPlaying) {effects.pause(); isPlaying = false;} " +
								  "}" +
								"}");
			writer.WriteEndElement();
		}

        private void AddVolumeControlIntegration(XmlWriter writer) {
            writer.WriteStartElement(Constants.PREFIX_MX, "Script", Constants.NAMESPACE_MX);
            // Reads the global sound transform, changes its volume and assigns it back to
            // SoundMixer so that the new volume applies.
            writer.WriteCData("public function setVolume(aVolume:Number):void {\n" +
                              "  var st:SoundTransform  = SoundMixer.soundTransform;\n" +
                              "  st.volume = aVolume;\n" +
                              "  SoundMixer.soundTransform = st;\n" +
                              "}");
            writer.WriteEndElement();
        }
        
        /// <summary>
        /// Saves the watermark image to the output folder
        /// </summary>
        /// <returns>relative path of the watermark</returns>
        private string CreateWatermark()
        {
            // The random name keeps slides that share one output folder from overwriting each
            // other. Each call saves a new copy in outDir, where AddWatermark's ../../ path
            // reaches it.
            string watermarkPath = Path.GetRandomFileName() + ".png";
            var logo = Resource1.product_logo;
            logo.Save(Path.Combine(outDir, watermarkPath), ImageFormat.Png);
            return watermarkPath;
        }

        /// <summary>
        /// Adds the provided image as a watermark
        /// </summary>
        /// <param name="writer">Xml writer</param>
        /// <param name="imgName">image resource or filepath relative to the application being compiled</param>
        private void AddWatermark(XmlWriter writer, string imgName)
        {
            writer.WriteStartElement("jv", "Image", Constants.NAMESPACE_JV);
            // Disabling the mouse lets clicks pass through the centred watermark to the slide
            // content beneath it.
            writer.WriteAttributeString("mouseEnabled", "false");
            writer.WriteAttributeString("horizontalCenter", "0");
            writer.WriteAttributeString("verticalCenter", "0");
            writer.WriteAttributeString("alpha", "0.5");
            writer.WriteAttributeString("source", Ppt2SwfUtils.getEmbedPath("../../" + imgName));
            writer.WriteEndElement();
        }        
        private void AddCalloutScript(XmlWriter writer)
        {
            writer.WriteStartElement(Constants.PREFIX_MX, "Script", Constants.NAMESPACE_MX);
            // calloutEndMethod signals completion by dispatching a slide_done event;
            // SlideHasCallout always returns false in the generated code.
            writer.WriteCData("public function calloutEndMethod():void { "
              + " dispatchEvent(new Event('slide_done'));" + "}"
              + "\npublic function SlideHasCallout():Boolean { return false; }");
            writer.WriteEndElement();
        }

        private void AddEffects(XmlWriter writer)
        {
            EffectConverter effectConverter = new EffectConverter();
            effectConverter.Writer = writer;
            // Both lookups must find a node, because SelectSingleNode returns null for a missing
            // node and reading InnerText on null throws.
            XmlNode node = globalSettings.SelectSingleNode("descendant::FlashCompSettings/SlideDuration");
            effectConverter.DefaultSlideDuration = node.InnerText;
            
            node = globalSettings.SelectSingleNode("descendant::FlashCompSettings/TimingBtwAnimations");
            effectConverter.DefaultAnimTiming = node.InnerText;
            
            // Tells the converter whether AddNarration inserted the narration play effect into
            // this slide's sequence.
            effectConverter.HasCoralNarration = hasNarration;
            effectConverter.addEffects(slide, effectShapeMap);

            duration = effectConverter.TotalDuration;
        }

        public string exportBackground(Slide duplicateSlide, List<Shape> masterShapes)
        {
            // Example: slide ID 42 gives 42_bg.jpg, saved directly in outDir rather than under
            // data\swf.
            string imgName = Convert.ToString(slide.SlideID) + "_bg.jpg";
            string filepath = outDir + "\\" + imgName;
            List<Shape> hiddenMasterShapes = new List<Shape>();
            //Work off duplicate slide
            try
            {    
                // Sweeps repeatedly until Count reaches zero, so any shape that one pass over the
                // live collection misses is deleted on a later pass.
                while (duplicateSlide.Shapes.Count > 0)
                {
                    foreach (Shape shape in duplicateSlide.Shapes)
                    {
                        shape.Delete();
                    }
                }

                // Master shapes are hidden while the background is exported,
                // they are written as separate shapes.
                try
                {
                    foreach (Microsoft.Office.Interop.PowerPoint.Shape s in masterShapes)
                    {
                        if (s.Visible == Microsoft.Office.Core.MsoTriState.msoTrue)
                        {
                            s.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
                            hiddenMasterShapes.Add(s);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure while hiding is logged at debug level and the export goes on; the
                    // shapes hidden so far are still restored by the outer finally.
                    PptConverter.logger.Debug(e);
                }

                //Remove all dates, footers, slidenumbers from background image
                duplicateSlide.HeadersFooters.DateAndTime.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
                duplicateSlide.HeadersFooters.Footer.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
                duplicateSlide.HeadersFooters.SlideNumber.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
                // The slide size is cast to int, so a fractional width or height is truncated for
                // the exported image.
                Ppt2SwfUtils.exportSlideImage(duplicateSlide, filepath, "JPG", (int)width, (int)height);
                applyCompression(filepath);
                return imgName;
            }
            finally
            {
                // Only shapes this method hid are made visible again, so master shapes that were
                // already hidden stay hidden.
                foreach (Microsoft.Office.Interop.PowerPoint.Shape s in hiddenMasterShapes)
                {
                    s.Visible = Microsoft.Office.Core.MsoTriState.msoTrue;
                }
            }            
        }

        /// <summary>
        /// Reserved for jpg compression; the image is left as exported.
        /// </summary>
        /// <param name="imagePath">image path</param>
        private void applyCompression(string imagePath)
        {
        }

        public List<Shape> GetMasterShapes(Slide slide)
        {
            List<Shape> masterShapes = new List<Shape>();

            //Allows for title master shapes to be written and will give priority to title masters
            Master master = slide.Design.SlideMaster;
            if (slide.Layout == PpSlideLayout.ppLayoutTitle && slide.Design.HasTitleMaster == Microsoft.Office.Core.MsoTriState.msoTrue)
            {
                master = slide.Design.TitleMaster;
            }

            Shapes shapes;

            // Only an exact 12.0 version reads the custom layout's shapes; any exception there,
            // including a bad index, falls back to the master's own shapes.
            if (PptVersion == Constants.PPT2007)
            {
                try
                {
                    //Sometimes index is returning 0 crashing Coral.
                    double CustomLayouts = slide.CustomLayout.Index;
                    shapes = master.CustomLayouts[CustomLayouts].Shapes;
                }
                catch (Exception)
                {
                    shapes = master.Shapes;
                }
            }
            else
            {
                shapes = master.Shapes;
            }

            // The shapes are copied into a list so that exportBackground and the writing loop can
            // each walk the same shapes.
            foreach (Shape shape in shapes)
            {
                masterShapes.Add(shape);
            }
            return masterShapes;
        }

        public void AddNarration(string slideNarrationPathFile, int bitrate)
        {
            // A missing file leaves the slide and hasNarration unchanged. AddNarration works on
            // the slide set through the Slide property, so that slide must be the one later passed
            // to WriteToMxmlFile for ClearNarration to find the shape.
            if (File.Exists(slideNarrationPathFile))
            {
                File.SetAttributes(slideNarrationPathFile, FileAttributes.Normal);   // fixes "access denied" exception
                int duration = Ppt2SwfUtils.GetLengthOfMp3File(slideNarrationPathFile);
                if (duration <= 0)
                {
                    // Rough estimate of the mp3 duration based on its size.
                    long fileSize = new FileInfo(slideNarrationPathFile).Length;
                    // Example: a 320000-byte file at bitrate 20 gives 320000 / 20 / 128 * 1000 =
                    // 125000, which becomes 125 seconds on the effect.
                    duration = (int)Math.Ceiling(fileSize / (double)bitrate / 128 * 1000);
                }

                // The shape is added at zero position and size and then named so that
                // ClearNarration can find it again.
                Shape mediaShape = slide.Shapes.AddMediaObject(slideNarrationPathFile, 0, 0, 0, 0);

                mediaShape.Name = CORAL_NARRATION;

                Effect audioPlayEffect = slide.TimeLine.MainSequence.AddEffect(mediaShape, MsoAnimEffect.msoAnimEffectMediaPlay, MsoAnimateByLevel.msoAnimateLevelNone, MsoAnimTriggerType.msoAnimTriggerWithPrevious, 1);
                audioPlayEffect.Timing.Duration = duration / 1000f;   // the MP3 length is in milliseconds, the timing in seconds

                // If the effect landed after existing effects, it is moved to the front so that
                // the narration starts with the slide.
                if (audioPlayEffect.Index > 1)
                {
                    audioPlayEffect.MoveBefore(slide.TimeLine.MainSequence[1]);
                }

                // After the move, index 2 holds the slide's original first effect. If that effect
                // waited for the previous one, it would now wait for the audio; making it
                // with-previous keeps its start time, and the flag records the change.
                if (slide.TimeLine.MainSequence.Count > 1 &&
                    slide.TimeLine.MainSequence[2].Timing.TriggerType == MsoAnimTriggerType.msoAnimTriggerAfterPrevious)
                {
                    slide.TimeLine.MainSequence[2].Timing.TriggerType = MsoAnimTriggerType.msoAnimTriggerWithPrevious;
                    resetFirstTrigger = true;
                }
				hasNarration = true;
			}
		}

		public void ClearNarration()
		{
			// slide is the one WriteToMxmlFile last set, so it must be the slide that AddNarration
			// changed.
			Shape narrationShape = slide.Shapes[SlideConverter.CORAL_NARRATION];
			Effect narrationEffect = slide.TimeLine.MainSequence.FindFirstAnimationFor(narrationShape);
			if (narrationEffect != null)
            {
                narrationEffect.Delete();
                narrationEffect = null;
            }

            // Once the narration effect is deleted, the original first effect is back at index 1,
            // so its trigger is restored there.
            if (resetFirstTrigger)
            {
                slide.TimeLine.MainSequence[1].Timing.TriggerType = MsoAnimTriggerType.msoAnimTriggerAfterPrevious;
                resetFirstTrigger = false;
            }

            if (narrationShape != null)
            {
                narrationShape.Delete();
                narrationShape = null;
            }

            hasNarration = false;
		}
    }
}
