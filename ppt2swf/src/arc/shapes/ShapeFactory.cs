/*
 * Builds the shape object for each PowerPoint shape on a slide. Wrap picks a picture or auto-shape
 * wrapper by shape type, tags it with IdPrefix and DebugMode, and lets it read the shape.
 * WrapMasterShape handles shapes from the master. Ordinary master shapes are wrapped when the
 * slide shows master shapes. Date, slide-number and footer placeholders are copied, filled with
 * the slide's actual value, wrapped, and then deleted.
 */
using System;
using System.Text.RegularExpressions;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using MsoShapeType = Microsoft.Office.Core.MsoShapeType;
using ppt2swf.utils;

namespace ppt2swf.arc.shapes
{
	class ShapeFactory
	{
        public string TempDir;

        public string IdPrefix;

        public string PptVersion;

        public bool DebugMode;

        /// <summary>
        /// Matches a field: text between two fixed delimiter characters that contains no closing
        /// delimiter. WrapMasterShape replaces each match with the real value.
        /// </summary>
        public static string BRACKET = char.ConvertFromUtf32(0x2039) + "[^" + char.ConvertFromUtf32(0x203A) + "]*" + char.ConvertFromUtf32(0x203A);

		public IShape Wrap( PowerPoint.Shape shape )
		{
            BaseShape newShape = null;
            switch (shape.Type)
            {
                case MsoShapeType.msoPicture:
                    newShape = new PictureShape(TempDir);
                    break;

                case MsoShapeType.msoPlaceholder:
                    if (shape.PlaceholderFormat.Type == PowerPoint.PpPlaceholderType.ppPlaceholderPicture)
                    {
                        newShape = new PictureShape(TempDir);
                    }
                    else
                    {
                        newShape = new AutoShape(TempDir);
                    }
                    break;

                case MsoShapeType.msoAutoShape:
                case MsoShapeType.msoTextBox:
                    newShape = new AutoShape(TempDir);
                    break;

                // Any other shape type is rendered as an image.
                default:
                    newShape = new PictureShape(TempDir);
                    break;
            }

            if (newShape != null)
            {
                // ParentId must be set before Wrap, because Id includes it and PictureShape names
                // its exported file by Id.
                newShape.ParentId = IdPrefix;
                newShape.DebugMode = DebugMode;
                newShape.Wrap(shape);
            }

            return newShape;
		}


        public IShape WrapMasterShape(PowerPoint.Shape shape, PowerPoint.Slide slide)
        {
            // Fields are filled only while useFont stays true. It turns false when PptVersion is
            // "12.0", and on a title-layout slide whose master does not show headers and footers
            // on title slides.
            bool useFont = true;
            if (PptVersion == "12.0")
            {
                useFont = false;
            }
            else if (slide.Layout == PowerPoint.PpSlideLayout.ppLayoutTitle && slide.Master.HeadersFooters.DisplayOnTitleSlide != Microsoft.Office.Core.MsoTriState.msoTrue)
            {
                useFont = false;
            }

            bool isDisMasterShape = slide.DisplayMasterShapes == Microsoft.Office.Core.MsoTriState.msoTrue;
            // Non-placeholder master shapes are wrapped as they are when the slide displays master
            // shapes; otherwise they fall through to return null.
            if (shape.Type != MsoShapeType.msoPlaceholder && isDisMasterShape)
            {
                return this.Wrap(shape);
            }

            if (shape.Type == MsoShapeType.msoPlaceholder)
            {
                PowerPoint.Shape duplicatedShape = null;
                try
                {
                    string text = "";
                    switch (shape.PlaceholderFormat.Type)
                    {
                        case PowerPoint.PpPlaceholderType.ppPlaceholderDate:
                            if (useFont && slide.HeadersFooters.DateAndTime.Visible == Microsoft.Office.Core.MsoTriState.msoTrue)
                            {
                                // The placeholder is duplicated so its text can change without
                                // touching the master. The first item of the duplicate range is
                                // the copy, which is moved onto the original position.
                                duplicatedShape = shape.Duplicate()[1];

                                duplicatedShape.Left = shape.Left;
                                duplicatedShape.Top = shape.Top;
                                duplicatedShape.TextFrame.TextRange.Text = "";

                                if (slide.HeadersFooters.DateAndTime.UseFormat == Microsoft.Office.Core.MsoTriState.msoTrue)
                                {
                                    // InsertDateTime only renders the date in the chosen format.
                                    // That text is read back and substituted for the field in the
                                    // master's original text.
                                    duplicatedShape.TextFrame.TextRange.InsertDateTime(slide.HeadersFooters.DateAndTime.Format, Microsoft.Office.Core.MsoTriState.msoTrue);
                                    text = duplicatedShape.TextFrame.TextRange.Text;
                                    // Dollar signs are doubled because Regex.Replace reads "$" in
                                    // a replacement as a group reference.
                                    duplicatedShape.TextFrame.TextRange.Text = Regex.Replace(shape.TextFrame.TextRange.Text, BRACKET, text.Replace("$", "$$"));
                                }
                                else
                                {
                                    duplicatedShape.TextFrame.TextRange.Text = Regex.Replace(shape.TextFrame.TextRange.Text, BRACKET, slide.HeadersFooters.DateAndTime.Text.Replace("$", "$$"));
                                }

                                return Wrap(duplicatedShape);
                            }
                            break;
                        case PowerPoint.PpPlaceholderType.ppPlaceholderSlideNumber:
                            if (useFont && slide.HeadersFooters.SlideNumber.Visible == Microsoft.Office.Core.MsoTriState.msoTrue)
                            {
                                duplicatedShape = shape.Duplicate()[1];
                                duplicatedShape.Left = shape.Left;
                                duplicatedShape.Top = shape.Top;
                                // Slide numbers contain only digits, so no escaping is needed.
                                duplicatedShape.TextFrame.TextRange.Text = Regex.Replace(shape.TextFrame.TextRange.Text, BRACKET, slide.SlideNumber.ToString());

                                return Wrap(duplicatedShape);
                            }
                            break;
                        case PowerPoint.PpPlaceholderType.ppPlaceholderFooter:
                            if (useFont && slide.HeadersFooters.Footer.Visible == Microsoft.Office.Core.MsoTriState.msoTrue)
                            {
                                duplicatedShape = shape.Duplicate()[1];
                                duplicatedShape.Left = shape.Left;
                                duplicatedShape.Top = shape.Top;
                                duplicatedShape.TextFrame.TextRange.Text = Regex.Replace(shape.TextFrame.TextRange.Text, BRACKET, slide.HeadersFooters.Footer.Text.Replace("$", "$$"));
                                return Wrap(duplicatedShape);
                            }
                            break;

                        default:
                            // Other placeholder types yield no shape. A listed type whose field is
                            // hidden, or with useFont false, breaks out and also ends with null.
                            return null;
                    }
                }
                finally
                {
                    if (duplicatedShape != null)
                    {
                        // The copy is removed even when wrapping throws, but only after Wrap has
                        // returned. The wrapper must therefore take everything it needs from the
                        // copy during Wrap.
                        duplicatedShape.Delete();
                    }
                }
            }
            return null;
        }


        public TextShape NewText(PowerPoint.TextRange tr, double rotation)
		{
			TextShape shape = new TextShape();
            shape.DebugMode = DebugMode;
            // The rotation comes from the caller and is set before Wrap is called.
            shape.Rotation = rotation;
			shape.Wrap( tr );
			return shape;
		}
	}
}
