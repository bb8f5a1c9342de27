// Stand-in for PowerPoint's object model (Microsoft.Office.Interop.PowerPoint): presentations, tags, page setup,
// masters and layouts, and the stand-in's own presentation file (plain XML, read by Presentations.Open and
// written by Presentation.Save/SaveAs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public interface Presentations : IEnumerable
    {
        int Count { get; }
        Presentation this[object Index] { get; }
        Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse, MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue);
        Presentation Add(MsoTriState WithWindow = MsoTriState.msoTrue);
    }

    public interface Presentation
    {
        Application Application { get; }
        object Parent { get; }
        string Name { get; }
        string Path { get; }
        string FullName { get; }
        MsoTriState ReadOnly { get; }
        MsoTriState Saved { get; set; }
        Slides Slides { get; }
        Tags Tags { get; }
        PageSetup PageSetup { get; }
        Master SlideMaster { get; }
        Master TitleMaster { get; }
        MsoTriState HasTitleMaster { get; }
        SlideShowSettings SlideShowSettings { get; }
        SlideShowWindow SlideShowWindow { get; }
        DocumentWindows Windows { get; }
        void Save();
        void SaveAs(string FileName, PpSaveAsFileType FileFormat = PpSaveAsFileType.ppSaveAsDefault, MsoTriState EmbedTrueTypeFonts = MsoTriState.msoFalse);
        void Close();
    }

    public interface Tags
    {
        int Count { get; }
        string this[string Name] { get; }
        void Add(string Name, string Value);
        void Delete(string Name);
        string Name(int Index);
        string Value(int Index);
    }

    public interface PageSetup
    {
        float SlideWidth { get; set; }
        float SlideHeight { get; set; }
    }

    public interface _Master
    {
        Application Application { get; }
        string Name { get; }
        Shapes Shapes { get; }
        CustomLayouts CustomLayouts { get; }
        HeadersFooters HeadersFooters { get; }
        ColorScheme ColorScheme { get; }
    }

    public interface Master : _Master
    {
    }

    public interface Design
    {
        Master SlideMaster { get; }
        Master TitleMaster { get; }
        MsoTriState HasTitleMaster { get; }
    }

    public interface ColorScheme
    {
        int Count { get; }
        RGBColor get_Colors(PpColorSchemeIndex SchemeColorIndex);
    }

    public interface RGBColor
    {
        int RGB { get; set; }
    }

    public interface CustomLayouts
    {
        int Count { get; }
        CustomLayout this[object Index] { get; }
    }

    public interface CustomLayout
    {
        int Index { get; }
        string Name { get; }
        Shapes Shapes { get; }
    }

    public interface HeadersFooters
    {
        HeaderFooter DateAndTime { get; }
        HeaderFooter Footer { get; }
        HeaderFooter SlideNumber { get; }
        HeaderFooter Header { get; }
        MsoTriState DisplayOnTitleSlide { get; set; }
    }

    public interface HeaderFooter
    {
        MsoTriState Visible { get; set; }
        string Text { get; set; }
        MsoTriState UseFormat { get; set; }
        PpDateTimeFormat Format { get; set; }
    }

    internal class PresentationsImpl : Presentations
    {
        public int Count { get { return AppState.Presentations.Count; } }

        public Presentation this[object Index]
        {
            get
            {
                PresentationImpl found = Index is string
                    ? AppState.Presentations.Find(p => string.Equals(p.Name, (string)Index, StringComparison.OrdinalIgnoreCase))
                    : AppState.Presentations.ElementAtOrDefault(Convert.ToInt32(Index) - 1);
                if (found == null) throw new ArgumentException("Presentations.Item : Integer out of range or no presentation named " + Index + ".");
                return found;
            }
        }

        public Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse, MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue)
        {
            string full = Path.GetFullPath(FileName);
            PresentationImpl pres = AppState.Presentations.Find(p => p.FullPath == full);
            if (pres != null)
            {
                if (pres.Window != null) AppState.Activate(pres);
                return pres;
            }
            if (!File.Exists(full)) throw new COMException("Presentations.Open : PowerPoint could not open the file " + FileName + ".");
            pres = new PresentationImpl();
            // Only the stub's XML format is read; a file that PowerPoint itself wrote is not XML,
            // so XDocument.Load fails and Open throws a COMException where PowerPoint would open
            // it.
            PresentationFile.Load(pres, full);
            pres.FullPath = AppState.Is(Untitled) ? null : full;
            pres.IsReadOnly = AppState.Is(ReadOnly);
            if (pres.FullPath == null) pres.UntitledName = "Presentation" + (++AppState.Untitled);
            Register(pres, AppState.Is(WithWindow));
            if (AppState.PresentationOpen != null) AppState.PresentationOpen(pres);
            if (AppState.AfterPresentationOpen != null) AppState.AfterPresentationOpen(pres);
            return pres;
        }

        public Presentation Add(MsoTriState WithWindow = MsoTriState.msoTrue)
        {
            PresentationImpl pres = new PresentationImpl();
            pres.UntitledName = "Presentation" + (++AppState.Untitled);
            Register(pres, AppState.Is(WithWindow));
            if (AppState.NewPresentation != null) AppState.NewPresentation(pres);
            return pres;
        }

        private static void Register(PresentationImpl pres, bool withWindow)
        {
            AppState.Presentations.Add(pres);
            if (withWindow)
            {
                pres.Window = new DocumentWindowImpl(pres);
                if (pres.SlideList.Items.Count > 0) pres.Window.SelectedSlides.Add(pres.SlideList.Items[0]);
                AppState.Activate(pres);
            }
            AppState.RecordOpen();
        }

        public IEnumerator GetEnumerator() { return AppState.Presentations.ToList().GetEnumerator(); }
    }

    internal class PresentationImpl : Presentation
    {
        internal string FullPath;
        internal string UntitledName;
        internal bool IsReadOnly;
        internal DocumentWindowImpl Window;
        internal SlideShowWindowImpl ShowWindow;
        internal readonly SlidesImpl SlideList;
        internal readonly TagsImpl TagList = new TagsImpl();
        internal readonly PageSetupImpl Setup = new PageSetupImpl();
        internal readonly SlideShowSettingsImpl Settings;
        internal readonly MasterImpl Master, Title;
        internal int NextSlideId = 256, NextShapeId = 2;
        private MsoTriState saved = MsoTriState.msoTrue;

        public PresentationImpl()
        {
            SlideList = new SlidesImpl(this);
            Settings = new SlideShowSettingsImpl(this);
            Master = new MasterImpl(this, "Office Theme");
            Title = new MasterImpl(this, "Title Master");
        }

        public Application Application { get { return AppState.App; } }
        public object Parent { get { return AppState.App; } }
        public string Name { get { return FullPath != null ? System.IO.Path.GetFileName(FullPath) : UntitledName; } }
        public string Path { get { return FullPath != null ? System.IO.Path.GetDirectoryName(FullPath) : ""; } }
        public string FullName { get { return FullPath ?? UntitledName; } }
        public MsoTriState ReadOnly { get { return AppState.Tri(IsReadOnly); } }
        public MsoTriState Saved { get { return saved; } set { saved = value; } }
        public Slides Slides { get { return SlideList; } }
        public Tags Tags { get { return TagList; } }
        public PageSetup PageSetup { get { return Setup; } }
        public Master SlideMaster { get { return Master; } }
        public Master TitleMaster { get { return Title; } }
        /// <summary>
        /// Always msoFalse here although TitleMaster still returns an object; in PowerPoint,
        /// reading TitleMaster when HasTitleMaster is false raises an error.
        /// </summary>
        public MsoTriState HasTitleMaster { get { return MsoTriState.msoFalse; } }
        public SlideShowSettings SlideShowSettings { get { return Settings; } }

        public SlideShowWindow SlideShowWindow
        {
            get
            {
                if (ShowWindow == null) throw new COMException("Presentation.SlideShowWindow : Invalid request.  The presentation isn't being viewed in a slide show.");
                return ShowWindow;
            }
        }

        public DocumentWindows Windows
        {
            get { return new DocumentWindowsImpl(Window == null ? new DocumentWindow[0] : new DocumentWindow[] { Window }); }
        }

        public void Save()
        {
            if (FullPath == null) throw new COMException("Presentation.Save : The presentation has no file yet; use SaveAs.");
            if (IsReadOnly) throw new COMException("Presentation.Save : " + Name + " is read-only.");
            PresentationFile.Save(this, FullPath);
            saved = MsoTriState.msoTrue;
            if (AppState.PresentationSave != null) AppState.PresentationSave(this);
        }

        public void SaveAs(string FileName, PpSaveAsFileType FileFormat = PpSaveAsFileType.ppSaveAsDefault, MsoTriState EmbedTrueTypeFonts = MsoTriState.msoFalse)
        {
            string full = System.IO.Path.GetFullPath(FileName);
            // FileFormat and EmbedTrueTypeFonts are ignored: this always writes the stub's XML,
            // where PowerPoint writes the chosen format.
            PresentationFile.Save(this, full);
            FullPath = full;
            IsReadOnly = false;
            saved = MsoTriState.msoTrue;
            AppState.RecordOpen();
            if (AppState.PresentationSave != null) AppState.PresentationSave(this);
        }

        public void Close()
        {
            // A second Close does nothing here, and the object stays usable; in PowerPoint the
            // presentation object is gone after the first Close, and further calls on it raise an
            // error.
            if (!AppState.Presentations.Contains(this)) return;
            if (ShowWindow != null) ShowWindow.View.Exit();
            if (AppState.PresentationClose != null) AppState.PresentationClose(this);
            AppState.Presentations.Remove(this);
            if (AppState.Active == this)
                AppState.Activate(AppState.Presentations.LastOrDefault(p => p.Window != null));
            AppState.RecordOpen();
        }

        internal void Changed() { saved = MsoTriState.msoFalse; }
    }

    internal class TagsImpl : Tags
    {
        private readonly List<KeyValuePair<string, string>> tags = new List<KeyValuePair<string, string>>();

        public int Count { get { return tags.Count; } }

        public string this[string Name]
        {
            get
            {
                int i = Find(Name);
                return i < 0 ? "" : tags[i].Value;
            }
        }

        /// <summary>Tag names are kept in upper case, as PowerPoint does; an existing tag gets the new value.</summary>
        public void Add(string Name, string Value)
        {
            KeyValuePair<string, string> tag = new KeyValuePair<string, string>(Name.ToUpperInvariant(), Value ?? "");
            int i = Find(Name);
            if (i < 0) tags.Add(tag);
            else tags[i] = tag;
        }

        public void Delete(string Name)
        {
            int i = Find(Name);
            if (i >= 0) tags.RemoveAt(i);
        }

        public string Name(int Index) { return tags[Index - 1].Key; }
        public string Value(int Index) { return tags[Index - 1].Value; }

        private int Find(string name)
        {
            return tags.FindIndex(t => string.Equals(t.Key, name, StringComparison.OrdinalIgnoreCase));
        }

        internal XElement ToXml()
        {
            return new XElement("tags", tags.Select(t => new XElement("tag", new XAttribute("name", t.Key), new XAttribute("value", t.Value))));
        }

        internal void Load(XElement owner)
        {
            XElement el = owner.Element("tags");
            if (el == null) return;
            foreach (XElement tag in el.Elements("tag")) Add((string)tag.Attribute("name"), (string)tag.Attribute("value"));
        }
    }

    internal class PageSetupImpl : PageSetup
    {
        public float SlideWidth { get; set; } = 720;
        public float SlideHeight { get; set; } = 540;
    }

    internal class MasterImpl : Master, Design, ColorScheme, CustomLayouts, HeadersFooters
    {
        private readonly PresentationImpl pres;
        private readonly ShapesImpl shapes;
        private readonly List<CustomLayoutImpl> layouts = new List<CustomLayoutImpl>();
        private readonly RGBColorImpl[] colors;
        private readonly HeaderFooterImpl[] headerFooters = { new HeaderFooterImpl(), new HeaderFooterImpl(), new HeaderFooterImpl(), new HeaderFooterImpl() };

        public MasterImpl(PresentationImpl pres, string name)
        {
            this.pres = pres;
            Name = name;
            shapes = new ShapesImpl(this, pres);
            // One layout per positive PpSlideLayout member, named after the member without its
            // first eight characters, so ppLayoutTitleOnly gives TitleOnly and ppLayoutBlank gives
            // Blank; PowerPoint's layouts carry display names such as Title Slide instead.
            foreach (PpSlideLayout layout in Enum.GetValues(typeof(PpSlideLayout)))
                if (layout > 0) layouts.Add(new CustomLayoutImpl(layouts.Count + 1, layout.ToString().Substring(8), new ShapesImpl(this, pres)));
            // background, text, shadow, title, fill, accent 1-3 (Office colours are 0xBBGGRR)
            colors = new[] { 0xFFFFFF, 0x000000, 0x808080, 0x000000, 0xBD814F, 0x4D50C0, 0x59BB9B, 0xA26480 }.Select(c => new RGBColorImpl { RGB = c }).ToArray();
            DisplayOnTitleSlide = MsoTriState.msoTrue;
        }

        public Application Application { get { return AppState.App; } }
        public string Name { get; private set; }
        public Shapes Shapes { get { return shapes; } }
        public CustomLayouts CustomLayouts { get { return this; } }
        public HeadersFooters HeadersFooters { get { return this; } }
        public ColorScheme ColorScheme { get { return this; } }

        Master Design.SlideMaster { get { return pres.Master; } }
        Master Design.TitleMaster { get { return pres.Title; } }
        MsoTriState Design.HasTitleMaster { get { return pres.HasTitleMaster; } }

        int ColorScheme.Count { get { return colors.Length; } }

        public RGBColor get_Colors(PpColorSchemeIndex SchemeColorIndex)
        {
            int i = (int)SchemeColorIndex;
            if (i < 1 || i > colors.Length) throw new ArgumentException("ColorScheme.Colors : Invalid enumeration value.");
            return colors[i - 1];
        }

        int CustomLayouts.Count { get { return layouts.Count; } }
        CustomLayout CustomLayouts.this[object Index] { get { return layouts[Convert.ToInt32(Index) - 1]; } }
        internal CustomLayout Layout(PpSlideLayout layout) { return layouts[Math.Max(1, Math.Min(layouts.Count, (int)layout)) - 1]; }

        public HeaderFooter DateAndTime { get { return headerFooters[0]; } }
        public HeaderFooter Footer { get { return headerFooters[1]; } }
        public HeaderFooter SlideNumber { get { return headerFooters[2]; } }
        public HeaderFooter Header { get { return headerFooters[3]; } }
        public MsoTriState DisplayOnTitleSlide { get; set; }
    }

    internal class HeadersFootersImpl : HeadersFooters
    {
        public HeaderFooter DateAndTime { get; } = new HeaderFooterImpl();
        public HeaderFooter Footer { get; } = new HeaderFooterImpl();
        public HeaderFooter SlideNumber { get; } = new HeaderFooterImpl();
        public HeaderFooter Header { get; } = new HeaderFooterImpl();
        public MsoTriState DisplayOnTitleSlide { get; set; } = MsoTriState.msoTrue;
    }

    internal class HeaderFooterImpl : HeaderFooter
    {
        public MsoTriState Visible { get; set; } = MsoTriState.msoFalse;
        public string Text { get; set; } = "";
        public MsoTriState UseFormat { get; set; } = MsoTriState.msoFalse;
        public PpDateTimeFormat Format { get; set; } = PpDateTimeFormat.ppDateTimeMdyy;
    }

    internal class RGBColorImpl : RGBColor
    {
        public int RGB { get; set; }
    }

    internal class CustomLayoutImpl : CustomLayout
    {
        public CustomLayoutImpl(int index, string name, Shapes shapes)
        {
            Index = index;
            Name = name;
            Shapes = shapes;
        }

        public int Index { get; private set; }
        public string Name { get; private set; }
        public Shapes Shapes { get; private set; }
    }

    /// <summary>
    /// The stand-in's presentation file: plain XML (the name ends in .ppt as the code expects).
    /// &lt;presentation slideWidth slideHeight advanceMode rangeType showType&gt; &lt;tags&gt;&lt;tag name value/&gt;&lt;/tags&gt;
    /// &lt;slide id name layout hidden advanceOnTime advanceOnClick advanceTime displayMasterShapes&gt; tags, shapes
    /// (&lt;shape id name type ... &gt;&lt;text&gt;&lt;p&gt;paragraph&lt;/p&gt;&lt;/text&gt;&lt;/shape&gt;), effects
    /// (&lt;effect shape type trigger .../&gt;) and &lt;notes&gt;&lt;p&gt;...&lt;/p&gt;&lt;/notes&gt; &lt;/slide&gt; &lt;/presentation&gt;.
    /// </summary>
    internal static class PresentationFile
    {
        internal static void Load(PresentationImpl pres, string path)
        {
            XElement root;
            try
            {
                root = XDocument.Load(path).Root;
            }
            catch (Exception e)
            {
                throw new COMException("Presentations.Open : PowerPoint could not read " + path + " (" + e.Message + ").");
            }
            if (root.Name != "presentation") throw new COMException("Presentations.Open : " + path + " is not a presentation.");
            pres.Setup.SlideWidth = X.F(root, "slideWidth", 720);
            pres.Setup.SlideHeight = X.F(root, "slideHeight", 540);
            pres.Settings.Load(root);
            pres.TagList.Load(root);
            foreach (XElement slide in root.Elements("slide")) pres.SlideList.Load(slide, pres.SlideList.Items.Count);
        }

        internal static void Save(PresentationImpl pres, string path)
        {
            XElement root = new XElement("presentation",
                new XAttribute("slideWidth", X.S(pres.Setup.SlideWidth)), new XAttribute("slideHeight", X.S(pres.Setup.SlideHeight)));
            pres.Settings.Save(root);
            root.Add(pres.TagList.ToXml());
            foreach (SlideImpl slide in pres.SlideList.Items) root.Add(slide.ToXml());
            new XDocument(root).Save(path);
        }
    }

    /// <summary>Reading and writing of attributes in the presentation file.</summary>
    internal static class X
    {
        internal static string S(float value) { return value.ToString("R", CultureInfo.InvariantCulture); }
        internal static string Str(XElement el, string name, string fallback = "") { return (string)el.Attribute(name) ?? fallback; }
        internal static float F(XElement el, string name, float fallback)
        {
            XAttribute a = el.Attribute(name);
            return a == null ? fallback : float.Parse(a.Value, CultureInfo.InvariantCulture);
        }
        internal static int I(XElement el, string name, int fallback) { XAttribute a = el.Attribute(name); return a == null ? fallback : int.Parse(a.Value, CultureInfo.InvariantCulture); }
        internal static bool B(XElement el, string name, bool fallback) { XAttribute a = el.Attribute(name); return a == null ? fallback : bool.Parse(a.Value); }
        internal static MsoTriState T(XElement el, string name, bool fallback) { return AppState.Tri(B(el, name, fallback)); }
        internal static T E<T>(XElement el, string name, T fallback) where T : struct
        {
            XAttribute a = el.Attribute(name);
            return a == null ? fallback : (T)Enum.Parse(typeof(T), a.Value);
        }
        internal static XAttribute A(string name, object value)
        {
            if (value is float) return new XAttribute(name, S((float)value));
            if (value is MsoTriState) return new XAttribute(name, AppState.Is((MsoTriState)value) ? "true" : "false");
            if (value is bool) return new XAttribute(name, (bool)value ? "true" : "false");
            return new XAttribute(name, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        /// <summary>Text is kept as &lt;p&gt; paragraphs; a line break (vertical tab) is written as U+2028.</summary>
        internal static XElement Paragraphs(string name, string text)
        {
            return new XElement(name, text.Split('\r').Select(p => new XElement("p", p.Replace('\v', '\u2028'))));
        }

        internal static string Text(XElement el)
        {
            return el == null ? "" : string.Join("\r", el.Elements("p").Select(p => p.Value.Replace('\u2028', '\v')).ToArray());
        }
    }
}
