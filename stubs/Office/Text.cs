// Stand-in for PowerPoint's object model (Microsoft.Office.Interop.PowerPoint): text frames and text ranges
// (paragraphs, runs, lines, words, characters), fonts, paragraph and bullet formats, rulers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public interface TextFrame
    {
        object Parent { get; }
        MsoTriState HasText { get; }
        MsoTextOrientation Orientation { get; set; }
        TextRange TextRange { get; }
        Ruler Ruler { get; }
        void DeleteText();
    }

    public interface TextRange
    {
        Application Application { get; }
        object Parent { get; }
        string Text { get; set; }
        int Start { get; }
        int Length { get; }
        int IndentLevel { get; set; }
        Font Font { get; }
        ParagraphFormat ParagraphFormat { get; }
        ActionSettings ActionSettings { get; }
        float BoundLeft { get; }
        float BoundTop { get; }
        float BoundWidth { get; }
        float BoundHeight { get; }
        TextRange Paragraphs(int Start = -1, int Length = -1);
        TextRange Sentences(int Start = -1, int Length = -1);
        TextRange Words(int Start = -1, int Length = -1);
        TextRange Characters(int Start = -1, int Length = -1);
        TextRange Lines(int Start = -1, int Length = -1);
        TextRange Runs(int Start = -1, int Length = -1);
        TextRange InsertAfter(string NewText = "");
        TextRange InsertBefore(string NewText = "");
        TextRange InsertDateTime(PpDateTimeFormat DateTimeFormat, MsoTriState InsertAsField = MsoTriState.msoFalse);
        void RotatedBounds(out float X1, out float Y1, out float X2, out float Y2, out float X3, out float Y3, out float x4, out float y4);
        void Delete();
    }

    public interface Font
    {
        string Name { get; set; }
        string NameAscii { get; set; }
        string NameComplexScript { get; set; }
        float Size { get; set; }
        MsoTriState Bold { get; set; }
        MsoTriState Italic { get; set; }
        MsoTriState Underline { get; set; }
        MsoTriState Subscript { get; set; }
        MsoTriState Superscript { get; set; }
        float BaselineOffset { get; set; }
        ColorFormat Color { get; }
    }

    public interface ParagraphFormat
    {
        PpParagraphAlignment Alignment { get; set; }
        BulletFormat Bullet { get; }
        MsoTriState LineRuleBefore { get; set; }
        MsoTriState LineRuleWithin { get; set; }
        float SpaceBefore { get; set; }
        float SpaceWithin { get; set; }
        PpDirection TextDirection { get; set; }
    }

    public interface BulletFormat
    {
        PpBulletType Type { get; set; }
        PpNumberedBulletStyle Style { get; set; }
        int Character { get; set; }
        int Number { get; }
        MsoTriState UseTextColor { get; set; }
        Font Font { get; }
    }

    public interface Ruler
    {
        RulerLevels Levels { get; }
    }

    public interface RulerLevels
    {
        int Count { get; }
        RulerLevel this[int Index] { get; }
    }

    public interface RulerLevel
    {
        float FirstMargin { get; set; }
        float LeftMargin { get; set; }
    }

    /// <summary>The text of a shape: one string (paragraphs end in '\r', line breaks are '\v') with one format.</summary>
    internal class TextFrameImpl : TextFrame, Ruler, RulerLevels
    {
        internal readonly ShapeImpl Shape;
        internal string Text = "";
        internal int IndentLevel = 1;
        internal readonly FontImpl FontFormat = new FontImpl();
        internal readonly ParagraphFormatImpl Para;
        private readonly RulerLevelImpl[] levels = Enumerable.Range(0, 5).Select(i => new RulerLevelImpl { FirstMargin = i * 36, LeftMargin = i * 36 }).ToArray();

        public TextFrameImpl(ShapeImpl shape, bool bullets)
        {
            Shape = shape;
            Para = new ParagraphFormatImpl(this);
            if (bullets) Para.BulletFormat.Type = PpBulletType.ppBulletUnnumbered;
            Orientation = MsoTextOrientation.msoTextOrientationHorizontal;
        }

        public object Parent { get { return Shape; } }
        public MsoTriState HasText { get { return AppState.Tri(Text.Length > 0); } }
        public MsoTextOrientation Orientation { get; set; }
        public TextRange TextRange { get { return new TextRangeImpl(this, 0, Text.Length); } }
        public Ruler Ruler { get { return this; } }
        public void DeleteText() { Text = ""; }

        RulerLevels Ruler.Levels { get { return this; } }
        int RulerLevels.Count { get { return levels.Length; } }
        RulerLevel RulerLevels.this[int Index] { get { return levels[Index - 1]; } }

        internal XElement ToXml()
        {
            XElement el = X.Paragraphs("text", Text);
            el.Add(X.A("font", FontFormat.Name), X.A("size", FontFormat.Size), X.A("bold", FontFormat.Bold), X.A("italic", FontFormat.Italic),
                X.A("underline", FontFormat.Underline), X.A("color", FontFormat.ColorFormat.RGB), X.A("orientation", Orientation),
                X.A("alignment", Para.Alignment), X.A("bullet", Para.BulletFormat.Type), X.A("indent", IndentLevel));
            return el;
        }

        internal void Load(XElement el)
        {
            Text = X.Text(el);
            FontFormat.Name = X.Str(el, "font", FontFormat.Name);
            FontFormat.Size = X.F(el, "size", FontFormat.Size);
            FontFormat.Bold = X.T(el, "bold", false);
            FontFormat.Italic = X.T(el, "italic", false);
            FontFormat.Underline = X.T(el, "underline", false);
            FontFormat.ColorFormat.RGB = X.I(el, "color", 0);
            Orientation = X.E(el, "orientation", Orientation);
            Para.Alignment = X.E(el, "alignment", Para.Alignment);
            Para.BulletFormat.Type = X.E(el, "bullet", Para.BulletFormat.Type);
            IndentLevel = X.I(el, "indent", 1);
        }
    }

    /// <summary>A stretch of a text frame's string; Paragraphs/Lines/Words/Runs/Characters pick inside it.</summary>
    internal class TextRangeImpl : TextRange
    {
        private readonly TextFrameImpl frame;
        private readonly int start;
        private int length;

        public TextRangeImpl(TextFrameImpl frame, int start, int length)
        {
            this.frame = frame;
            this.start = Math.Min(start, frame.Text.Length);
            this.length = Math.Max(0, Math.Min(length, frame.Text.Length - this.start));
        }

        public Application Application { get { return AppState.App; } }
        public object Parent { get { return frame; } }
        public int Start { get { return start + 1; } }
        public int Length { get { return length; } }
        public int IndentLevel { get { return frame.IndentLevel; } set { frame.IndentLevel = value; } }
        /// <summary>
        /// The font, the paragraph format and the indent level (357) belong to the whole frame in
        /// this stub, so setting them through any range changes all of the frame's text; in
        /// PowerPoint they apply only to the range's own characters and paragraphs.
        /// </summary>
        public Font Font { get { return frame.FontFormat; } }
        public ParagraphFormat ParagraphFormat { get { return frame.Para; } }
        public ActionSettings ActionSettings { get { return frame.Shape.Actions; } }

        public string Text
        {
            get { return frame.Text.Substring(start, length); }
            set
            {
                value = (value ?? "").Replace("\r\n", "\r").Replace('\n', '\r');
                frame.Text = frame.Text.Remove(start, length).Insert(start, value);
                length = value.Length;
            }
        }

        private float LineHeight { get { return frame.FontFormat.Size * 1.2f; } }
        private int LinesBefore { get { return frame.Text.Take(start).Count(c => c == '\r' || c == '\v'); } }
        /// <summary>
        /// These bounds are estimates built from the font size and the count of breaks, with no
        /// text layout; PowerPoint measures the text as it is laid out and wrapped.
        /// </summary>
        public float BoundLeft { get { return frame.Shape.Left + 7.2f; } }
        public float BoundTop { get { return frame.Shape.Top + 3.6f + LinesBefore * LineHeight; } }
        public float BoundWidth { get { return Math.Min(Math.Max(0, frame.Shape.Width - 14.4f), length * frame.FontFormat.Size * 0.5f); } }
        public float BoundHeight { get { return (Text.TrimEnd('\r', '\v').Count(c => c == '\r' || c == '\v') + 1) * LineHeight; } }

        public TextRange Paragraphs(int Start = -1, int Length = -1) { return Pick(Split("\r"), Start, Length); }
        /// <summary>
        /// Sentences splits only at paragraph ends here, exactly like Paragraphs; PowerPoint also
        /// splits at the end of each sentence.
        /// </summary>
        public TextRange Sentences(int Start = -1, int Length = -1) { return Pick(Split("\r"), Start, Length); }
        /// <summary>
        /// Lines splits only at paragraph ends and line breaks; PowerPoint also counts each line
        /// that word wrap creates.
        /// </summary>
        public TextRange Lines(int Start = -1, int Length = -1) { return Pick(Split("\r\v"), Start, Length); }
        /// <summary>
        /// Runs splits by paragraph here, since the stub keeps only one format per frame;
        /// PowerPoint starts a new run wherever the character formatting changes.
        /// </summary>
        public TextRange Runs(int Start = -1, int Length = -1) { return Pick(Split("\r"), Start, Length); }
        public TextRange Characters(int Start = -1, int Length = -1) { return Pick(Enumerable.Range(0, length).Select(i => new[] { i, 1 }).ToList(), Start, Length); }

        /// <summary>A word runs to the end of the blanks and breaks that follow it.</summary>
        public TextRange Words(int Start = -1, int Length = -1)
        {
            string text = Text;
            List<int[]> words = new List<int[]>();
            for (int i = 0; i < text.Length;)
            {
                int j = i;
                while (j < text.Length && !char.IsWhiteSpace(text[j])) j++;
                while (j < text.Length && char.IsWhiteSpace(text[j])) j++;
                words.Add(new[] { i, j - i });
                i = j;
            }
            return Pick(words, Start, Length);
        }

        public TextRange InsertAfter(string NewText = "")
        {
            TextRangeImpl inserted = new TextRangeImpl(frame, start + length, 0);
            inserted.Text = NewText;
            length += NewText.Length;
            return inserted;
        }

        public TextRange InsertBefore(string NewText = "")
        {
            TextRangeImpl inserted = new TextRangeImpl(frame, start, 0);
            inserted.Text = NewText;
            return inserted;
        }

        public TextRange InsertDateTime(PpDateTimeFormat DateTimeFormat, MsoTriState InsertAsField = MsoTriState.msoFalse)
        {
            // Every format except ppDateTimeHmm gives the short date, and InsertAsField is
            // ignored, so plain text is always inserted; PowerPoint formats the value by each
            // PpDateTimeFormat and can insert a field that updates itself.
            return InsertAfter(DateTime.Now.ToString(DateTimeFormat == PpDateTimeFormat.ppDateTimeHmm ? "H:mm" : "d"));
        }

        public void RotatedBounds(out float X1, out float Y1, out float X2, out float Y2, out float X3, out float Y3, out float x4, out float y4)
        {
            ShapeImpl shape = frame.Shape;
            double angle = shape.Rotation * Math.PI / 180, cx = shape.Left + shape.Width / 2, cy = shape.Top + shape.Height / 2;
            float[] xs = { BoundLeft, BoundLeft + BoundWidth, BoundLeft + BoundWidth, BoundLeft };
            float[] ys = { BoundTop, BoundTop, BoundTop + BoundHeight, BoundTop + BoundHeight };
            float[] rx = new float[4], ry = new float[4];
            for (int i = 0; i < 4; i++)
            {
                rx[i] = (float)(cx + (xs[i] - cx) * Math.Cos(angle) - (ys[i] - cy) * Math.Sin(angle));
                ry[i] = (float)(cy + (xs[i] - cx) * Math.Sin(angle) + (ys[i] - cy) * Math.Cos(angle));
            }
            X1 = rx[0]; Y1 = ry[0]; X2 = rx[1]; Y2 = ry[1]; X3 = rx[2]; Y3 = ry[2]; x4 = rx[3]; y4 = ry[3];
        }

        public void Delete() { Text = ""; }

        /// <summary>Segments of this range that end after one of the delimiters (offsets relative to the range).</summary>
        private List<int[]> Split(string delimiters)
        {
            string text = Text;
            List<int[]> parts = new List<int[]>();
            int from = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (delimiters.IndexOf(text[i]) < 0) continue;
                parts.Add(new[] { from, i + 1 - from });
                from = i + 1;
            }
            if (from < text.Length) parts.Add(new[] { from, text.Length - from });
            return parts;
        }

        /// <summary>Items first..first+count-1 (1-based; -1: all, or one); past the end an empty range at the end.</summary>
        private TextRange Pick(List<int[]> parts, int first, int count)
        {
            if (first == -1) return new TextRangeImpl(frame, start, length);
            if (count < 1) count = 1;
            if (first < 1 || first > parts.Count) return new TextRangeImpl(frame, start + length, 0);
            int[] a = parts[first - 1], b = parts[Math.Min(parts.Count, first + count - 1) - 1];
            return new TextRangeImpl(frame, start + a[0], b[0] + b[1] - a[0]);
        }
    }

    internal class FontImpl : Font
    {
        internal readonly ColorFormatImpl ColorFormat = new ColorFormatImpl(0);
        private string name = "Arial";

        public string Name { get { return name; } set { name = value; } }
        /// <summary>
        /// NameAscii and NameComplexScript share one name with Name in this stub, so setting any
        /// one of them changes all three; in PowerPoint each is a separate font setting.
        /// </summary>
        public string NameAscii { get { return name; } set { name = value; } }
        public string NameComplexScript { get { return name; } set { name = value; } }
        public float Size { get; set; } = 18;
        public MsoTriState Bold { get; set; } = MsoTriState.msoFalse;
        public MsoTriState Italic { get; set; } = MsoTriState.msoFalse;
        public MsoTriState Underline { get; set; } = MsoTriState.msoFalse;
        public MsoTriState Subscript { get { return AppState.Tri(BaselineOffset < 0); } set { BaselineOffset = AppState.Is(value) ? -0.25f : 0; } }
        public MsoTriState Superscript { get { return AppState.Tri(BaselineOffset > 0); } set { BaselineOffset = AppState.Is(value) ? 0.3f : 0; } }
        public float BaselineOffset { get; set; }
        public ColorFormat Color { get { return ColorFormat; } }
    }

    internal class ParagraphFormatImpl : ParagraphFormat
    {
        internal readonly BulletFormatImpl BulletFormat;

        public ParagraphFormatImpl(TextFrameImpl frame) { BulletFormat = new BulletFormatImpl(frame); }

        public PpParagraphAlignment Alignment { get; set; } = PpParagraphAlignment.ppAlignLeft;
        public BulletFormat Bullet { get { return BulletFormat; } }
        public MsoTriState LineRuleBefore { get; set; } = MsoTriState.msoTrue;
        public MsoTriState LineRuleWithin { get; set; } = MsoTriState.msoTrue;
        public float SpaceBefore { get; set; }
        public float SpaceWithin { get; set; } = 1;
        public PpDirection TextDirection { get; set; } = PpDirection.ppDirectionLeftToRight;
    }

    internal class BulletFormatImpl : BulletFormat
    {
        private readonly TextFrameImpl frame;

        public BulletFormatImpl(TextFrameImpl frame) { this.frame = frame; }

        public PpBulletType Type { get; set; } = PpBulletType.ppBulletNone;
        public PpNumberedBulletStyle Style { get; set; } = PpNumberedBulletStyle.ppBulletArabicPeriod;
        public int Character { get; set; } = 8226;
        /// <summary>
        /// This stub always returns 1; PowerPoint returns the bullet number of the paragraph in a
        /// numbered list.
        /// </summary>
        public int Number { get { return 1; } }
        public MsoTriState UseTextColor { get; set; } = MsoTriState.msoTrue;
        public Font Font { get { return frame.FontFormat; } }
    }

    internal class RulerLevelImpl : RulerLevel
    {
        public float FirstMargin { get; set; }
        public float LeftMargin { get; set; }
    }
}
