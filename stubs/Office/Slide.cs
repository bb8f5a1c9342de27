// Stand-in for PowerPoint's object model (Microsoft.Office.Interop.PowerPoint): slides, slide ranges, transitions
// and the export of a slide as an image (System.Drawing: blank background, shape boxes and text).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Drawing = System.Drawing;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public interface Slides : IEnumerable
    {
        int Count { get; }
        Slide this[object Index] { get; }
        Slide FindBySlideID(int SlideID);
        Slide Add(int Index, PpSlideLayout Layout);
        SlideRange Range(object Index = null);
    }

    public interface _Slide
    {
        Application Application { get; }
        object Parent { get; }
        string Name { get; set; }
        Shapes Shapes { get; }
        Tags Tags { get; }
        int SlideID { get; }
        int SlideIndex { get; }
        int SlideNumber { get; }
        PpSlideLayout Layout { get; set; }
        TimeLine TimeLine { get; }
        SlideShowTransition SlideShowTransition { get; }
        HeadersFooters HeadersFooters { get; }
        Master Master { get; }
        Design Design { get; }
        CustomLayout CustomLayout { get; }
        SlideRange NotesPage { get; }
        MsoTriState DisplayMasterShapes { get; set; }
        SlideRange Duplicate();
        void Export(string FileName, string FilterName, int ScaleWidth = 0, int ScaleHeight = 0);
        void Select();
        void Delete();
    }

    public interface Slide : _Slide
    {
    }

    public interface SlideRange : IEnumerable
    {
        int Count { get; }
        Slide this[object Index] { get; }
        Shapes Shapes { get; }
        int SlideID { get; }
        int SlideIndex { get; }
        Tags Tags { get; }
    }

    public interface SlideShowTransition
    {
        MsoTriState Hidden { get; set; }
        MsoTriState AdvanceOnTime { get; set; }
        MsoTriState AdvanceOnClick { get; set; }
        float AdvanceTime { get; set; }
    }

    internal class SlidesImpl : Slides
    {
        private readonly PresentationImpl pres;
        internal readonly List<SlideImpl> Items = new List<SlideImpl>();

        public SlidesImpl(PresentationImpl pres) { this.pres = pres; }

        public int Count { get { return Items.Count; } }

        public Slide this[object Index]
        {
            get
            {
                SlideImpl slide = Index is string ? Items.Find(s => s.Name == (string)Index) : Items.ElementAtOrDefault(Convert.ToInt32(Index) - 1);
                if (slide == null) throw new COMException("Slides.Item : Integer out of range. " + Index + " is not in the valid range of 1 to " + Items.Count + ".");
                return slide;
            }
        }

        public Slide FindBySlideID(int SlideID)
        {
            SlideImpl slide = Items.Find(s => s.SlideID == SlideID);
            if (slide == null) throw new COMException("Slides.FindBySlideID : Item not found. No slide has the ID " + SlideID + ".");
            return slide;
        }

        public Slide Add(int Index, PpSlideLayout Layout)
        {
            if (Index < 1 || Index > Items.Count + 1) throw new COMException("Slides.Add : Index out of range.");
            SlideImpl slide = new SlideImpl(pres, pres.NextSlideId++, Layout, true);
            Items.Insert(Index - 1, slide);
            pres.Changed();
            if (AppState.PresentationNewSlide != null) AppState.PresentationNewSlide(slide);
            return slide;
        }

        public SlideRange Range(object Index = null)
        {
            if (Index == null) return new SlideRangeImpl(Items);
            IEnumerable indexes = Index as IEnumerable;
            if (indexes == null || Index is string) indexes = new[] { Index };
            return new SlideRangeImpl(indexes.Cast<object>().Select(i => (SlideImpl)this[i]));
        }

        internal SlideImpl Load(XElement el, int position)
        {
            SlideImpl slide = new SlideImpl(pres, X.I(el, "id", pres.NextSlideId), X.E(el, "layout", PpSlideLayout.ppLayoutText), false);
            pres.NextSlideId = Math.Max(pres.NextSlideId, slide.SlideID + 1);
            slide.Load(el);
            Items.Insert(position, slide);
            return slide;
        }

        public IEnumerator GetEnumerator() { return Items.ToList().GetEnumerator(); }
    }

    internal class SlideImpl : Slide, SlideShowTransition
    {
        internal readonly PresentationImpl Pres;
        private readonly int id;
        private readonly SlideImpl notes, owner;
        internal readonly ShapesImpl ShapeList;
        internal readonly SequenceImpl Main;
        private readonly TagsImpl tags = new TagsImpl();
        private readonly HeadersFootersImpl headersFooters = new HeadersFootersImpl();

        public SlideImpl(PresentationImpl pres, int id, PpSlideLayout layout, bool withPlaceholders, SlideImpl owner = null)
        {
            Pres = pres;
            this.id = id;
            this.owner = owner;
            Layout = layout;
            ShapeList = new ShapesImpl(this, pres);
            Main = new SequenceImpl(this);
            Name = owner == null ? "Slide" + id : "Notes" + id;
            DisplayMasterShapes = MsoTriState.msoTrue;
            Hidden = MsoTriState.msoFalse;
            AdvanceOnTime = MsoTriState.msoFalse;
            AdvanceOnClick = MsoTriState.msoTrue;
            float w = pres.Setup.SlideWidth, h = pres.Setup.SlideHeight;
            if (owner != null)
            {
                // the notes page: the slide image and the notes text placeholder
                ShapeList.AddPlaceholder(PpPlaceholderType.ppPlaceholderTitle, "Slide Image Placeholder 1", w * 0.15f, h * 0.08f, w * 0.7f, h * 0.4f);
                ShapeList.AddPlaceholder(PpPlaceholderType.ppPlaceholderBody, "Notes Placeholder 2", w * 0.1f, h * 0.52f, w * 0.8f, h * 0.4f);
                return;
            }
            notes = new SlideImpl(pres, id, PpSlideLayout.ppLayoutText, true, this);
            if (!withPlaceholders || layout == PpSlideLayout.ppLayoutBlank) return;
            // Placeholders here sit at fixed fractions of the slide size and are chosen from the
            // layout value alone. In PowerPoint they come from the slide's custom layout, so, for
            // example, a two-content layout gets two content placeholders rather than one title
            // and one body.
            if (layout == PpSlideLayout.ppLayoutTitle)
            {
                ShapeList.AddPlaceholder(PpPlaceholderType.ppPlaceholderCenterTitle, "Title 1", w * 0.075f, h * 0.31f, w * 0.85f, h * 0.21f);
                ShapeList.AddPlaceholder(PpPlaceholderType.ppPlaceholderSubtitle, "Subtitle 2", w * 0.15f, h * 0.57f, w * 0.7f, h * 0.25f);
                return;
            }
            ShapeList.AddPlaceholder(PpPlaceholderType.ppPlaceholderTitle, "Title 1", w * 0.05f, h * 0.04f, w * 0.9f, h * 0.17f);
            if (layout != PpSlideLayout.ppLayoutTitleOnly)
                ShapeList.AddPlaceholder(PpPlaceholderType.ppPlaceholderBody, "Text Placeholder 2", w * 0.05f, h * 0.23f, w * 0.9f, h * 0.66f);
        }

        public Application Application { get { return AppState.App; } }
        public object Parent { get { return Pres; } }
        public string Name { get; set; }
        public Shapes Shapes { get { return ShapeList; } }
        public Tags Tags { get { return tags; } }
        public int SlideID { get { return id; } }
        public int SlideIndex { get { return owner != null ? owner.SlideIndex : Pres.SlideList.Items.IndexOf(this) + 1; } }
        public int SlideNumber { get { return SlideIndex; } }
        public PpSlideLayout Layout { get; set; }
        public TimeLine TimeLine { get { return Main; } }
        public SlideShowTransition SlideShowTransition { get { return this; } }
        public HeadersFooters HeadersFooters { get { return headersFooters; } }
        public Master Master { get { return Pres.Master; } }
        public Design Design { get { return Pres.Master; } }
        public CustomLayout CustomLayout { get { return Pres.Master.Layout(Layout); } }
        public MsoTriState DisplayMasterShapes { get; set; }

        public SlideRange NotesPage
        {
            get
            {
                if (notes == null) throw new COMException("Slide.NotesPage : Invalid request.  This is a notes page.");
                return new SlideRangeImpl(new[] { notes });
            }
        }

        public MsoTriState Hidden { get; set; }
        public MsoTriState AdvanceOnTime { get; set; }
        public MsoTriState AdvanceOnClick { get; set; }
        public float AdvanceTime { get; set; }

        /// <summary>A copy right after this slide, with a new SlideID.</summary>
        public SlideRange Duplicate()
        {
            XElement copy = ToXml();
            copy.SetAttributeValue("id", Pres.NextSlideId);
            SlideImpl slide = Pres.SlideList.Load(copy, SlideIndex);
            Pres.Changed();
            return new SlideRangeImpl(new[] { slide });
        }

        public void Export(string FileName, string FilterName, int ScaleWidth = 0, int ScaleHeight = 0)
        {
            float w = Pres.Setup.SlideWidth, h = Pres.Setup.SlideHeight;
            // Unlike PowerPoint, which renders the slide as shown (background, master shapes, real
            // shape geometry and effects), this stub exports a white page. It draws only this
            // slide's own visible shapes, each as a box with optional picture and text.
            Picture.Render(FileName, Picture.Format(FilterName), ScaleWidth, ScaleHeight, w, h, Drawing.Color.White, new Drawing.RectangleF(0, 0, w, h), ShapeList.Items);
        }

        public void Select()
        {
            if (Pres.Window == null) throw new COMException("Slide.Select : Invalid request.  The window has no view to select in.");
            Pres.Window.Select(this, null, true);
        }

        public void Delete()
        {
            if (Pres.Window != null) Pres.Window.Forget(this, null);
            Pres.SlideList.Items.Remove(this);
            Pres.Changed();
        }

        internal XElement ToXml()
        {
            XElement el = new XElement("slide", X.A("id", id), X.A("name", Name), X.A("layout", Layout), X.A("hidden", Hidden),
                X.A("advanceOnTime", AdvanceOnTime), X.A("advanceOnClick", AdvanceOnClick), X.A("advanceTime", AdvanceTime),
                X.A("displayMasterShapes", DisplayMasterShapes), tags.ToXml());
            foreach (ShapeImpl shape in ShapeList.Items) el.Add(shape.ToXml());
            foreach (EffectImpl effect in Main.Items) el.Add(effect.ToXml());
            el.Add(X.Paragraphs("notes", notes.ShapeList.Items[1].Frame.Text));
            return el;
        }

        internal void Load(XElement el)
        {
            Name = X.Str(el, "name", Name);
            Hidden = X.T(el, "hidden", false);
            AdvanceOnTime = X.T(el, "advanceOnTime", false);
            AdvanceOnClick = X.T(el, "advanceOnClick", true);
            AdvanceTime = X.F(el, "advanceTime", 0);
            DisplayMasterShapes = X.T(el, "displayMasterShapes", true);
            tags.Load(el);
            foreach (XElement shape in el.Elements("shape")) ShapeList.Load(shape, ShapeList.Items.Count);
            foreach (XElement effect in el.Elements("effect")) Main.Load(effect);
            notes.ShapeList.Items[1].Frame.Text = X.Text(el.Element("notes"));
        }
    }

    internal class SlideRangeImpl : SlideRange
    {
        private readonly List<SlideImpl> slides;

        public SlideRangeImpl(IEnumerable<SlideImpl> slides) { this.slides = slides.ToList(); }

        public int Count { get { return slides.Count; } }
        public Slide this[object Index] { get { return slides[Convert.ToInt32(Index) - 1]; } }
        public Shapes Shapes { get { return One.Shapes; } }
        public int SlideID { get { return One.SlideID; } }
        public int SlideIndex { get { return One.SlideIndex; } }
        public Tags Tags { get { return One.Tags; } }
        public IEnumerator GetEnumerator() { return slides.GetEnumerator(); }

        private SlideImpl One
        {
            get
            {
                if (slides.Count != 1) throw new COMException("SlideRange : Invalid request.  This works on a range of one slide.");
                return slides[0];
            }
        }
    }

    /// <summary>Images of slides and shapes: a blank background, shape boxes, pictures and text. No rendering engine.</summary>
    internal static class Picture
    {
        internal static ImageFormat Format(string filter)
        {
            switch ((filter ?? "png").Trim('.').ToLowerInvariant())
            {
                case "jpg": case "jpeg": return ImageFormat.Jpeg;
                case "gif": return ImageFormat.Gif;
                case "bmp": return ImageFormat.Bmp;
                case "png": return ImageFormat.Png;
                default: throw new COMException("Export : The filter " + filter + " is not installed.");
            }
        }

        /// <summary>
        /// Any value not listed gives PNG here. PowerPoint writes the other formats it names, such
        /// as ppShapeFormatEMF and ppShapeFormatWMF, in their own formats.
        /// </summary>
        internal static ImageFormat Format(PpShapeFormat filter)
        {
            switch (filter)
            {
                case PpShapeFormat.ppShapeFormatJPG: return ImageFormat.Jpeg;
                case PpShapeFormat.ppShapeFormatGIF: return ImageFormat.Gif;
                case PpShapeFormat.ppShapeFormatBMP: return ImageFormat.Bmp;
                default: return ImageFormat.Png;
            }
        }

        /// <summary>Draws the shapes inside area (points) onto a width x height image (0: the area at 96 dpi).</summary>
        internal static void Render(string file, ImageFormat format, int width, int height, float areaWidth, float areaHeight,
            Drawing.Color background, Drawing.RectangleF area, IEnumerable<ShapeImpl> shapes)
        {
            if (width <= 0) width = Math.Max(1, (int)Math.Round(areaWidth * 96 / 72));
            if (height <= 0) height = Math.Max(1, (int)Math.Round(areaHeight * 96 / 72));
            using (Drawing.Bitmap bitmap = new Drawing.Bitmap(width, height))
            {
                using (Drawing.Graphics g = Drawing.Graphics.FromImage(bitmap))
                {
                    g.Clear(format.Equals(ImageFormat.Png) || format.Equals(ImageFormat.Gif) ? background : Drawing.Color.White);
                    g.ScaleTransform(width / Math.Max(1f, area.Width), height / Math.Max(1f, area.Height));
                    g.TranslateTransform(-area.Left, -area.Top);
                    foreach (ShapeImpl shape in shapes)
                        if (AppState.Is(shape.Visible)) Draw(g, shape);
                }
                using (System.IO.Stream stream = System.IO.File.Create(file)) bitmap.Save(stream, format);
            }
        }

        private static void Draw(Drawing.Graphics g, ShapeImpl shape)
        {
            // Every shape, whatever its geometry or rotation, is drawn as its unrotated bounding
            // rectangle. PowerPoint draws the shape's actual outline.
            Drawing.RectangleF box = new Drawing.RectangleF(shape.Left, shape.Top, Math.Max(1, shape.Width), Math.Max(1, shape.Height));
            if (shape.File != null && (shape.Type == MsoShapeType.msoPicture || shape.Type == MsoShapeType.msoLinkedPicture))
            {
                try
                {
                    using (Drawing.Image image = Drawing.Image.FromFile(shape.File)) g.DrawImage(image, box);
                    return;
                }
                catch (Exception)
                {
                }
            }
            if (AppState.Is(shape.FillFormat.Visible))
                using (Drawing.Brush brush = new Drawing.SolidBrush(Color(shape.FillFormat.ForeColor.RGB))) g.FillRectangle(brush, box);
            if (AppState.Is(shape.LineFormat.Visible))
                using (Drawing.Pen pen = new Drawing.Pen(Color(shape.LineFormat.ForeColor.RGB), Math.Max(0.5f, shape.LineFormat.Weight)))
                    g.DrawRectangle(pen, box.X, box.Y, box.Width, box.Height);
            // The whole frame is drawn with the frame's single font, wrapped in the box. Per-run
            // formatting, paragraph alignment, bullets, margins and autofit, which PowerPoint
            // applies, are ignored.
            if (shape.Frame != null && shape.Frame.Text.Length > 0)
            {
                FontImpl font = shape.Frame.FontFormat;
                Drawing.FontStyle style = (AppState.Is(font.Bold) ? Drawing.FontStyle.Bold : 0) | (AppState.Is(font.Italic) ? Drawing.FontStyle.Italic : 0)
                    | (AppState.Is(font.Underline) ? Drawing.FontStyle.Underline : 0);
                using (Drawing.Font f = new Drawing.Font(font.Name, Math.Max(1, font.Size), style, Drawing.GraphicsUnit.World))
                using (Drawing.Brush brush = new Drawing.SolidBrush(Color(font.Color.RGB)))
                    g.DrawString(shape.Frame.Text.Replace('\r', '\n').Replace('\v', '\n'), f, brush, box);
            }
        }

        /// <summary>Office colours are 0xBBGGRR.</summary>
        internal static Drawing.Color Color(int rgb) { return Drawing.Color.FromArgb(rgb & 0xFF, (rgb >> 8) & 0xFF, (rgb >> 16) & 0xFF); }
    }
}
