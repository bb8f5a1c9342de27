// Stand-in for PowerPoint's object model (Microsoft.Office.Interop.PowerPoint): shapes, shape collections and
// ranges, and the formats hung on a shape (fill, line, colour, OLE object, link, sound, table, diagram...).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public interface Shapes : IEnumerable
    {
        Application Application { get; }
        object Parent { get; }
        int Count { get; }
        Shape this[object Index] { get; }
        Shape Title { get; }
        MsoTriState HasTitle { get; }
        Placeholders Placeholders { get; }
        Shape AddShape(MsoAutoShapeType Type, float Left, float Top, float Width, float Height);
        Shape AddTextbox(MsoTextOrientation Orientation, float Left, float Top, float Width, float Height);
        Shape AddPicture(string FileName, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width = -1, float Height = -1);
        Shape AddMediaObject(string FileName, float Left = 0, float Top = 0, float Width = -1, float Height = -1);
        Shape AddOLEObject(float Left = 0, float Top = 0, float Width = -1, float Height = -1, string ClassName = "", string FileName = "",
            MsoTriState DisplayAsIcon = MsoTriState.msoFalse, string IconFileName = "", int IconIndex = 0, string IconLabel = "", MsoTriState Link = MsoTriState.msoFalse);
        ShapeRange Range(object Index = null);
    }

    public interface Placeholders : IEnumerable
    {
        int Count { get; }
        Shape this[int Index] { get; }
    }

    public interface Shape
    {
        Application Application { get; }
        object Parent { get; }
        string Name { get; set; }
        int Id { get; }
        MsoShapeType Type { get; }
        MsoAutoShapeType AutoShapeType { get; set; }
        float Left { get; set; }
        float Top { get; set; }
        float Width { get; set; }
        float Height { get; set; }
        float Rotation { get; set; }
        MsoTriState Visible { get; set; }
        MsoTriState HorizontalFlip { get; }
        MsoTriState VerticalFlip { get; }
        MsoTriState Connector { get; }
        string AlternativeText { get; set; }
        Tags Tags { get; }
        MsoTriState HasTextFrame { get; }
        TextFrame TextFrame { get; }
        MsoTriState HasTable { get; }
        Table Table { get; }
        MsoTriState HasDiagram { get; }
        Diagram Diagram { get; }
        GroupShapes GroupItems { get; }
        FillFormat Fill { get; }
        LineFormat Line { get; }
        ShadowFormat Shadow { get; }
        Adjustments Adjustments { get; }
        ActionSettings ActionSettings { get; }
        ConnectorFormat ConnectorFormat { get; }
        PlaceholderFormat PlaceholderFormat { get; }
        OLEFormat OLEFormat { get; }
        LinkFormat LinkFormat { get; }
        PpMediaType MediaType { get; }
        SoundFormat SoundFormat { get; }
        AnimationSettings AnimationSettings { get; }
        TextEffectFormat TextEffect { get; }
        void Export(string PathName, PpShapeFormat Filter, int ScaleWidth = 0, int ScaleHeight = 0, PpExportMode ExportMode = PpExportMode.ppRelativeToSlide);
        ShapeRange Duplicate();
        ShapeRange Ungroup();
        void Select(MsoTriState Replace = MsoTriState.msoTrue);
        void Delete();
    }

    public interface ShapeRange : IEnumerable
    {
        int Count { get; }
        [IndexerName("_Default")]
        Shape this[object Index] { get; }
        Shape Item(object Index);
        Shape Group();
        void Delete();
    }

    public interface GroupShapes : IEnumerable
    {
        int Count { get; }
        Shape this[object Index] { get; }
    }

    public interface ColorFormat
    {
        int RGB { get; set; }
        PpColorSchemeIndex SchemeColor { get; set; }
        MsoColorType Type { get; }
    }

    public interface FillFormat
    {
        MsoFillType Type { get; }
        MsoTriState Visible { get; set; }
        ColorFormat ForeColor { get; }
        ColorFormat BackColor { get; }
        float Transparency { get; set; }
        MsoGradientColorType GradientColorType { get; }
        MsoGradientStyle GradientStyle { get; }
        int GradientVariant { get; }
        float GradientDegree { get; }
        MsoPresetGradientType PresetGradientType { get; }
        GradientStops GradientStops { get; }
        void Solid();
        void OneColorGradient(MsoGradientStyle Style, int Variant, float Degree);
        void TwoColorGradient(MsoGradientStyle Style, int Variant);
        void PresetGradient(MsoGradientStyle Style, int Variant, MsoPresetGradientType PresetGradientType);
    }

    public interface LineFormat
    {
        MsoTriState Visible { get; set; }
        float Weight { get; set; }
        ColorFormat ForeColor { get; }
        MsoArrowheadStyle BeginArrowheadStyle { get; set; }
        MsoArrowheadStyle EndArrowheadStyle { get; set; }
    }

    public interface ShadowFormat
    {
        MsoTriState Visible { get; set; }
        float Size { get; set; }
    }

    public interface Adjustments
    {
        int Count { get; }
        float this[int Index] { get; set; }
    }

    public interface ActionSettings
    {
        ActionSetting this[PpMouseActivation Index] { get; }
    }

    public interface ActionSetting
    {
        PpActionType Action { get; set; }
        Hyperlink Hyperlink { get; }
    }

    public interface Hyperlink
    {
        string Address { get; set; }
        string SubAddress { get; set; }
    }

    public interface ConnectorFormat
    {
        MsoConnectorType Type { get; set; }
        MsoTriState BeginConnected { get; }
        MsoTriState EndConnected { get; }
    }

    public interface PlaceholderFormat
    {
        PpPlaceholderType Type { get; }
    }

    public interface OLEFormat
    {
        string ProgID { get; }
        object Object { get; }
    }

    public interface LinkFormat
    {
        string SourceFullName { get; set; }
    }

    public interface SoundFormat
    {
        PpSoundFormatType Type { get; }
        string SourceFullName { get; }
        PpSoundFormatType Export(string FileName);
    }

    public interface AnimationSettings
    {
        PlaySettings PlaySettings { get; }
    }

    public interface PlaySettings
    {
        MsoTriState HideWhileNotPlaying { get; set; }
    }

    public interface TextEffectFormat
    {
        MsoPresetTextEffectShape PresetShape { get; }
        MsoPresetTextEffect PresetTextEffect { get; }
    }

    public interface Table
    {
        Rows Rows { get; }
        Columns Columns { get; }
        Cell Cell(int Row, int Column);
    }

    public interface Rows : IEnumerable
    {
        int Count { get; }
    }

    public interface Row
    {
        CellRange Cells { get; }
    }

    public interface CellRange : IEnumerable
    {
        int Count { get; }
    }

    public interface Cell
    {
        Shape Shape { get; }
    }

    public interface Columns
    {
        int Count { get; }
    }

    public interface Diagram
    {
        DiagramNodes Nodes { get; }
    }

    public interface DiagramNodes
    {
        int Count { get; }
        DiagramNode this[object Index] { get; }
    }

    public interface DiagramNode
    {
        Shape Shape { get; }
    }

    internal class ShapesImpl : Shapes
    {
        private readonly object parent;
        private readonly PresentationImpl pres;
        internal readonly List<ShapeImpl> Items = new List<ShapeImpl>();

        public ShapesImpl(object parent, PresentationImpl pres)
        {
            this.parent = parent;
            this.pres = pres;
        }

        internal SlideImpl Slide { get { return parent as SlideImpl; } }
        internal PresentationImpl Pres { get { return pres; } }
        public Application Application { get { return AppState.App; } }
        public object Parent { get { return parent; } }
        public int Count { get { return Items.Count; } }

        public Shape this[object Index]
        {
            get
            {
                ShapeImpl shape = Index is string ? Items.Find(s => s.Name == (string)Index) : Items.ElementAtOrDefault(Convert.ToInt32(Index) - 1);
                if (shape == null) throw new ArgumentException("Shapes.Item : The item " + Index + " was not found in the collection.");
                return shape;
            }
        }

        private ShapeImpl TitleShape
        {
            get
            {
                return Items.Find(s => s.Placeholder == PpPlaceholderType.ppPlaceholderTitle || s.Placeholder == PpPlaceholderType.ppPlaceholderCenterTitle
                    || s.Placeholder == PpPlaceholderType.ppPlaceholderVerticalTitle);
            }
        }

        public Shape Title
        {
            get
            {
                if (TitleShape == null) throw new COMException("Shapes.Title : Invalid request.  This slide has no title.");
                return TitleShape;
            }
        }

        public MsoTriState HasTitle { get { return AppState.Tri(TitleShape != null); } }
        public Placeholders Placeholders { get { return new PlaceholdersImpl(Items.Where(s => s.Placeholder != null)); } }

        public Shape AddShape(MsoAutoShapeType Type, float Left, float Top, float Width, float Height)
        {
            ShapeImpl shape = New(MsoShapeType.msoAutoShape, Type.ToString().Substring(8), Left, Top, Width, Height);
            shape.AutoShapeType = Type;
            shape.Frame = new TextFrameImpl(shape, false);
            shape.FillFormat.Visible = MsoTriState.msoTrue;
            shape.LineFormat.Visible = MsoTriState.msoTrue;
            return shape;
        }

        public Shape AddTextbox(MsoTextOrientation Orientation, float Left, float Top, float Width, float Height)
        {
            ShapeImpl shape = New(MsoShapeType.msoTextBox, "TextBox", Left, Top, Width, Height);
            shape.Frame = new TextFrameImpl(shape, false);
            shape.Frame.Orientation = Orientation;
            return shape;
        }

        public Shape AddPicture(string FileName, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width = -1, float Height = -1)
        {
            string file = Existing(FileName);
            if (Width < 0 || Height < 0)
            {
                try
                {
                    using (System.Drawing.Image image = System.Drawing.Image.FromFile(file))
                    {
                        if (Width < 0) Width = image.Width * 72f / image.HorizontalResolution;
                        if (Height < 0) Height = image.Height * 72f / image.VerticalResolution;
                    }
                }
                catch (Exception e)
                {
                    throw new COMException("Shapes.AddPicture : The file " + FileName + " is not a picture (" + e.Message + ").");
                }
            }
            bool linked = AppState.Is(LinkToFile);
            ShapeImpl shape = New(linked ? MsoShapeType.msoLinkedPicture : MsoShapeType.msoPicture, "Picture", Left, Top, Width, Height);
            shape.File = file;
            shape.Linked = linked;
            return shape;
        }

        public Shape AddMediaObject(string FileName, float Left = 0, float Top = 0, float Width = -1, float Height = -1)
        {
            string file = Existing(FileName);
            ShapeImpl shape = New(MsoShapeType.msoMedia, Path.GetFileName(file), Left, Top, Width < 0 ? 48 : Width, Height < 0 ? 48 : Height);
            shape.Name = Path.GetFileName(file);
            shape.File = file;
            shape.Linked = true;
            return shape;
        }

        /// <summary>A Flash control (ClassName ShockwaveFlash.ShockwaveFlash...) or an object embedded or linked from a file.</summary>
        public Shape AddOLEObject(float Left = 0, float Top = 0, float Width = -1, float Height = -1, string ClassName = "", string FileName = "",
            MsoTriState DisplayAsIcon = MsoTriState.msoFalse, string IconFileName = "", int IconIndex = 0, string IconLabel = "", MsoTriState Link = MsoTriState.msoFalse)
        {
            Width = Width < 0 ? 100 : Width;
            Height = Height < 0 ? 100 : Height;
            ShapeImpl shape;
            if (!string.IsNullOrEmpty(ClassName) && ClassName.StartsWith("ShockwaveFlash", StringComparison.OrdinalIgnoreCase))
            {
                shape = New(MsoShapeType.msoOLEControlObject, "ShockwaveFlash", Left, Top, Width, Height);
                shape.ProgId = ClassName;
                shape.Flash = new FlashObject();
                return shape;
            }
            // An object named only by ClassName always fails here unless it is a Flash control,
            // and the message always blames a missing server; PowerPoint creates a new object of
            // that class when its server application is installed.
            if (string.IsNullOrEmpty(FileName)) throw new COMException("Shapes.AddOLEObject : The server application " + ClassName + " is not installed.");
            bool linked = AppState.Is(Link);
            shape = New(linked ? MsoShapeType.msoLinkedOLEObject : MsoShapeType.msoEmbeddedOLEObject, "Object", Left, Top, Width, Height);
            shape.ProgId = string.IsNullOrEmpty(ClassName) ? "Package" : ClassName;
            shape.File = Existing(FileName);
            shape.Linked = linked;
            return shape;
        }

        public ShapeRange Range(object Index = null)
        {
            if (Index == null) return new ShapeRangeImpl(Items);
            IEnumerable indexes = Index as IEnumerable;
            if (indexes == null || Index is string) indexes = new[] { Index };
            return new ShapeRangeImpl(indexes.Cast<object>().Select(i => (ShapeImpl)this[i]));
        }

        internal ShapeImpl AddPlaceholder(PpPlaceholderType type, string name, float left, float top, float width, float height)
        {
            ShapeImpl shape = New(MsoShapeType.msoPlaceholder, name, left, top, width, height);
            shape.Name = name;
            shape.Placeholder = type;
            shape.Frame = new TextFrameImpl(shape, type == PpPlaceholderType.ppPlaceholderBody && !name.StartsWith("Notes"));
            shape.Frame.FontFormat.Size = type == PpPlaceholderType.ppPlaceholderTitle || type == PpPlaceholderType.ppPlaceholderCenterTitle ? 44 : type == PpPlaceholderType.ppPlaceholderBody ? 28 : 32;
            if (type == PpPlaceholderType.ppPlaceholderCenterTitle || type == PpPlaceholderType.ppPlaceholderSubtitle)
                shape.Frame.Para.Alignment = PpParagraphAlignment.ppAlignCenter;
            return shape;
        }

        private ShapeImpl New(MsoShapeType type, string baseName, float left, float top, float width, float height)
        {
            ShapeImpl shape = new ShapeImpl(this, pres.NextShapeId++, type);
            shape.Name = baseName + " " + (shape.Id - 1);
            shape.Left = left;
            shape.Top = top;
            shape.Width = width;
            shape.Height = height;
            Items.Add(shape);
            pres.Changed();
            return shape;
        }

        private static string Existing(string fileName)
        {
            string file = Path.GetFullPath(fileName);
            if (!File.Exists(file)) throw new COMException("The file " + fileName + " was not found.");
            return file;
        }

        internal ShapeImpl Load(XElement el, int position)
        {
            ShapeImpl shape = new ShapeImpl(this, X.I(el, "id", pres.NextShapeId), X.E(el, "type", MsoShapeType.msoAutoShape));
            pres.NextShapeId = Math.Max(pres.NextShapeId, shape.Id + 1);
            shape.Load(el);
            Items.Insert(position, shape);
            return shape;
        }

        public IEnumerator GetEnumerator() { return Items.ToList().GetEnumerator(); }
    }

    internal class PlaceholdersImpl : Placeholders
    {
        private readonly List<ShapeImpl> shapes;

        public PlaceholdersImpl(IEnumerable<ShapeImpl> shapes) { this.shapes = shapes.ToList(); }

        public int Count { get { return shapes.Count; } }

        public Shape this[int Index]
        {
            get
            {
                if (Index < 1 || Index > shapes.Count) throw new COMException("Placeholders.Item : Integer out of range.");
                return shapes[Index - 1];
            }
        }

        public IEnumerator GetEnumerator() { return shapes.GetEnumerator(); }
    }

    internal class ShapeImpl : Shape, PlaceholderFormat, OLEFormat, LinkFormat, SoundFormat, AnimationSettings, PlaySettings, ShadowFormat
    {
        internal readonly ShapesImpl Owner;
        private readonly int id;
        private readonly MsoShapeType type;
        private readonly TagsImpl tags = new TagsImpl();
        internal PpPlaceholderType? Placeholder;
        internal TextFrameImpl Frame;
        internal string File, ProgId;
        internal bool Linked;
        internal FlashObject Flash;
        internal readonly FillFormatImpl FillFormat = new FillFormatImpl();
        internal readonly LineFormatImpl LineFormat = new LineFormatImpl();
        internal readonly ActionSettingsImpl Actions = new ActionSettingsImpl();
        private readonly List<float> adjustments = new List<float>();
        private bool hideWhileNotPlaying;

        public ShapeImpl(ShapesImpl owner, int id, MsoShapeType type)
        {
            Owner = owner;
            this.id = id;
            this.type = type;
            Visible = MsoTriState.msoTrue;
            AlternativeText = "";
            AutoShapeType = type == MsoShapeType.msoAutoShape || type == MsoShapeType.msoTextBox || type == MsoShapeType.msoPlaceholder
                ? MsoAutoShapeType.msoShapeRectangle : MsoAutoShapeType.msoShapeMixed;
        }

        internal SlideImpl Slide { get { return Owner.Slide; } }
        public Application Application { get { return AppState.App; } }
        public object Parent { get { return Owner.Parent; } }
        public string Name { get; set; }
        public int Id { get { return id; } }
        public MsoShapeType Type { get { return type; } }
        public MsoAutoShapeType AutoShapeType { get; set; }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public float Rotation { get; set; }
        public MsoTriState Visible { get; set; }
        public MsoTriState HorizontalFlip { get; internal set; }
        public MsoTriState VerticalFlip { get; internal set; }
        /// <summary>
        /// Connector is always msoFalse in this stub, which makes no connector shapes, whereas
        /// PowerPoint returns msoTrue for a connector.
        /// </summary>
        public MsoTriState Connector { get { return MsoTriState.msoFalse; } }
        public string AlternativeText { get; set; }
        public Tags Tags { get { return tags; } }
        public MsoTriState HasTextFrame { get { return AppState.Tri(Frame != null); } }
        /// <summary>
        /// HasTable is always msoFalse in this stub, and Table below always throws, because it
        /// holds no tables; PowerPoint gives msoTrue and the table's object model for a table
        /// shape.
        /// </summary>
        public MsoTriState HasTable { get { return MsoTriState.msoFalse; } }
        /// <summary>
        /// HasDiagram is always msoFalse here, and Diagram below always throws; in PowerPoint a
        /// diagram shape reports msoTrue and returns its nodes.
        /// </summary>
        public MsoTriState HasDiagram { get { return MsoTriState.msoFalse; } }
        public FillFormat Fill { get { return FillFormat; } }
        public LineFormat Line { get { return LineFormat; } }
        public ShadowFormat Shadow { get { return this; } }
        public ActionSettings ActionSettings { get { return Actions; } }
        public AnimationSettings AnimationSettings { get { return this; } }

        public TextFrame TextFrame { get { return Check(Frame, "TextFrame", "This shape has no text frame."); } }
        public Table Table { get { throw Fault("Table", "This member can only be accessed for a table."); } }
        public Diagram Diagram { get { throw Fault("Diagram", "This member can only be accessed for a diagram."); } }
        /// <summary>
        /// GroupItems always throws in this stub, since none of its shapes is a group; PowerPoint
        /// returns the member shapes of a group shape.
        /// </summary>
        public GroupShapes GroupItems { get { throw Fault("GroupItems", "This member can only be accessed for a group."); } }
        /// <summary>
        /// ConnectorFormat always throws here, because no shape is a connector; PowerPoint returns
        /// the connector's format for a connector shape.
        /// </summary>
        public ConnectorFormat ConnectorFormat { get { throw Fault("ConnectorFormat", "This member can only be accessed for a connector."); } }
        /// <summary>
        /// TextEffect always throws in this stub, which makes no WordArt; PowerPoint returns the
        /// text effect settings of a WordArt shape.
        /// </summary>
        public TextEffectFormat TextEffect { get { throw Fault("TextEffect", "This member can only be accessed for a WordArt object."); } }
        public PlaceholderFormat PlaceholderFormat { get { return Check(Placeholder != null ? this : null, "PlaceholderFormat", "This shape is not a placeholder."); } }
        public OLEFormat OLEFormat { get { return Check(ProgId != null ? this : null, "OLEFormat", "This shape is not an OLE object."); } }
        public LinkFormat LinkFormat { get { return Check(Linked && type != MsoShapeType.msoMedia ? this : null, "LinkFormat", "This shape is not linked."); } }
        public SoundFormat SoundFormat { get { return Check(MediaType == PpMediaType.ppMediaTypeSound ? this : null, "SoundFormat", "This shape is not a sound."); } }

        public PpMediaType MediaType
        {
            get
            {
                if (type != MsoShapeType.msoMedia) return PpMediaType.ppMediaTypeMixed;
                string ext = Path.GetExtension(File).ToLowerInvariant();
                return ext == ".wav" || ext == ".mp3" || ext == ".mid" || ext == ".midi" || ext == ".wma" || ext == ".aif" ? PpMediaType.ppMediaTypeSound : PpMediaType.ppMediaTypeMovie;
            }
        }

        /// <summary>
        /// Shapes made by AddShape start with an empty adjustment list in this stub, so Count is 0
        /// and any index throws; PowerPoint gives an adjustable autoshape, such as a rounded
        /// rectangle, its adjustment values from the start.
        /// </summary>
        public Adjustments Adjustments { get { return new AdjustmentsImpl(adjustments); } }

        private T Check<T>(T value, string member, string message) where T : class
        {
            if (value == null) throw Fault(member, message);
            return value;
        }

        private static COMException Fault(string member, string message) { return new COMException("Shape." + member + " : Invalid request.  " + message); }

        PpPlaceholderType PlaceholderFormat.Type { get { return Placeholder.Value; } }
        string OLEFormat.ProgID { get { return ProgId; } }
        object OLEFormat.Object { get { return Flash; } }
        string LinkFormat.SourceFullName { get { return File; } set { File = value; } }
        string SoundFormat.SourceFullName { get { return File; } }

        PpSoundFormatType SoundFormat.Type
        {
            get
            {
                string ext = Path.GetExtension(File).ToLowerInvariant();
                // PowerPoint reports an MP3 like a MIDI sound (a sound its MCI player plays), as ppt2swf's exportMediaFile expects
                return ext == ".wav" ? PpSoundFormatType.ppSoundWAV : ext == ".mid" || ext == ".midi" || ext == ".mp3" ? PpSoundFormatType.ppSoundMIDI : PpSoundFormatType.ppSoundNone;
            }
        }

        /// <summary>Writes the sound's data to FileName.</summary>
        PpSoundFormatType SoundFormat.Export(string FileName)
        {
            System.IO.File.Copy(File, FileName, true);
            return ((SoundFormat)this).Type;
        }

        PlaySettings AnimationSettings.PlaySettings { get { return this; } }
        MsoTriState PlaySettings.HideWhileNotPlaying { get { return AppState.Tri(hideWhileNotPlaying); } set { hideWhileNotPlaying = AppState.Is(value); } }
        /// <summary>
        /// The shadow always reads as invisible and writes are ignored in this stub; PowerPoint
        /// stores the setting and draws the shadow.
        /// </summary>
        MsoTriState ShadowFormat.Visible { get { return MsoTriState.msoFalse; } set { } }
        /// <summary>
        /// Size always reads 0 and ignores writes here, unlike PowerPoint, which keeps the shadow
        /// size that was set.
        /// </summary>
        float ShadowFormat.Size { get { return 0; } set { } }

        public void Export(string PathName, PpShapeFormat Filter, int ScaleWidth = 0, int ScaleHeight = 0, PpExportMode ExportMode = PpExportMode.ppRelativeToSlide)
        {
            Picture.Render(PathName, Picture.Format(Filter), ScaleWidth, ScaleHeight, Width, Height, System.Drawing.Color.Transparent,
                new System.Drawing.RectangleF(Left, Top, Width, Height), new[] { this });
        }

        /// <summary>A copy in the same place, with a new id.</summary>
        public ShapeRange Duplicate()
        {
            XElement copy = ToXml();
            copy.SetAttributeValue("id", Owner.Pres.NextShapeId);
            ShapeImpl shape = Owner.Load(copy, Owner.Items.Count);
            shape.Name = Name + " " + (shape.Id - 1);
            return new ShapeRangeImpl(new[] { shape });
        }

        /// <summary>
        /// Ungroup always throws in this stub, as it has no group shapes; PowerPoint splits a group
        /// into its member shapes and returns them as a range.
        /// </summary>
        public ShapeRange Ungroup() { throw Fault("Ungroup", "This member can only be accessed for a group."); }

        public void Select(MsoTriState Replace = MsoTriState.msoTrue)
        {
            if (Slide == null || Slide.Pres.Window == null) throw Fault("Select", "The window has no view to select in.");
            Slide.Pres.Window.Select(Slide, this, AppState.Is(Replace));
        }

        public void Delete()
        {
            Owner.Items.Remove(this);
            if (Slide != null)
            {
                Slide.Main.Items.RemoveAll(e => e.Target == this);
                if (Slide.Pres.Window != null) Slide.Pres.Window.Forget(null, this);
            }
            Owner.Pres.Changed();
        }

        internal XElement ToXml()
        {
            XElement el = new XElement("shape", X.A("id", id), X.A("name", Name), X.A("type", type), X.A("autoShapeType", AutoShapeType),
                X.A("left", Left), X.A("top", Top), X.A("width", Width), X.A("height", Height), X.A("rotation", Rotation), X.A("visible", Visible),
                X.A("fill", FillFormat.Visible), X.A("fillColor", FillFormat.Fore.RGB), X.A("line", LineFormat.Visible), X.A("lineColor", LineFormat.Fore.RGB),
                X.A("lineWeight", LineFormat.Weight));
            if (Placeholder != null) el.Add(X.A("placeholder", Placeholder.Value));
            if (AlternativeText.Length > 0) el.Add(X.A("alt", AlternativeText));
            if (File != null) el.Add(X.A("file", File), X.A("linked", Linked));
            if (ProgId != null) el.Add(X.A("progId", ProgId));
            if (Flash != null) el.Add(X.A("movie", Flash.Movie), X.A("backgroundColor", Flash.BackgroundColor));
            if (hideWhileNotPlaying) el.Add(X.A("hideWhileNotPlaying", true));
            if (adjustments.Count > 0) el.Add(X.A("adjustments", string.Join(" ", adjustments.Select(X.S).ToArray())));
            Actions.Save(el);
            el.Add(tags.ToXml());
            if (Frame != null) el.Add(Frame.ToXml());
            return el;
        }

        internal void Load(XElement el)
        {
            Name = X.Str(el, "name", "Shape " + (id - 1));
            AutoShapeType = X.E(el, "autoShapeType", AutoShapeType);
            Left = X.F(el, "left", 0);
            Top = X.F(el, "top", 0);
            Width = X.F(el, "width", 100);
            Height = X.F(el, "height", 100);
            Rotation = X.F(el, "rotation", 0);
            Visible = X.T(el, "visible", true);
            FillFormat.Visible = X.T(el, "fill", type == MsoShapeType.msoAutoShape);
            FillFormat.Fore.RGB = X.I(el, "fillColor", FillFormat.Fore.RGB);
            LineFormat.Visible = X.T(el, "line", type == MsoShapeType.msoAutoShape);
            LineFormat.Fore.RGB = X.I(el, "lineColor", LineFormat.Fore.RGB);
            LineFormat.Weight = X.F(el, "lineWeight", LineFormat.Weight);
            if (el.Attribute("placeholder") != null) Placeholder = X.E(el, "placeholder", PpPlaceholderType.ppPlaceholderBody);
            AlternativeText = X.Str(el, "alt");
            File = (string)el.Attribute("file");
            Linked = X.B(el, "linked", false);
            ProgId = (string)el.Attribute("progId");
            if (ProgId != null && ProgId.StartsWith("ShockwaveFlash", StringComparison.OrdinalIgnoreCase))
                Flash = new FlashObject { Movie = X.Str(el, "movie"), BackgroundColor = X.I(el, "backgroundColor", -1) };
            hideWhileNotPlaying = X.B(el, "hideWhileNotPlaying", false);
            adjustments.AddRange(X.Str(el, "adjustments").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(a => float.Parse(a, System.Globalization.CultureInfo.InvariantCulture)));
            Actions.Load(el);
            tags.Load(el);
            XElement text = el.Element("text");
            if (text != null || type == MsoShapeType.msoAutoShape || type == MsoShapeType.msoTextBox || type == MsoShapeType.msoPlaceholder)
            {
                Frame = new TextFrameImpl(this, false);
                if (text != null) Frame.Load(text);
            }
        }
    }

    /// <summary>The Flash control of a ShockwaveFlash OLE shape, as OLEFormat.Object.</summary>
    internal class FlashObject : ShockwaveFlashObjects.ShockwaveFlash
    {
        public string Movie { get; set; } = "";
        public int BackgroundColor { get; set; } = -1;
    }

    internal class ShapeRangeImpl : ShapeRange
    {
        private readonly List<ShapeImpl> shapes;

        public ShapeRangeImpl(IEnumerable<ShapeImpl> shapes) { this.shapes = shapes.ToList(); }

        public int Count { get { return shapes.Count; } }
        [IndexerName("_Default")]
        public Shape this[object Index] { get { return Item(Index); } }

        public Shape Item(object Index)
        {
            ShapeImpl shape = Index is string ? shapes.Find(s => s.Name == (string)Index) : shapes.ElementAtOrDefault(Convert.ToInt32(Index) - 1);
            if (shape == null) throw new ArgumentException("ShapeRange.Item : The item " + Index + " was not found in the range.");
            return shape;
        }

        /// <summary>
        /// Group always throws NotImplementedException in this stub; PowerPoint combines the shapes
        /// of the range into one group shape and returns it.
        /// </summary>
        public Shape Group() { throw new NotImplementedException("The Office stand-in does not group shapes."); }

        public void Delete()
        {
            foreach (ShapeImpl shape in shapes) shape.Delete();
        }

        public IEnumerator GetEnumerator() { return shapes.GetEnumerator(); }
    }

    internal class ColorFormatImpl : ColorFormat
    {
        private int rgb;
        private PpColorSchemeIndex scheme = PpColorSchemeIndex.ppNotSchemeColor;

        public ColorFormatImpl(int rgb) { this.rgb = rgb; }

        public int RGB { get { return rgb; } set { rgb = value; scheme = PpColorSchemeIndex.ppNotSchemeColor; } }
        public PpColorSchemeIndex SchemeColor { get { return scheme; } set { scheme = value; } }
        public MsoColorType Type { get { return scheme == PpColorSchemeIndex.ppNotSchemeColor ? MsoColorType.msoColorTypeRGB : MsoColorType.msoColorTypeScheme; } }
    }

    internal class FillFormatImpl : FillFormat, GradientStops
    {
        internal readonly ColorFormatImpl Fore = new ColorFormatImpl(0xBD814F), Back = new ColorFormatImpl(0xFFFFFF);
        private readonly List<GradientStopImpl> stops = new List<GradientStopImpl>();

        public MsoFillType Type { get; private set; } = MsoFillType.msoFillSolid;
        public MsoTriState Visible { get; set; } = MsoTriState.msoFalse;
        public ColorFormat ForeColor { get { return Fore; } }
        public ColorFormat BackColor { get { return Back; } }
        public float Transparency { get; set; }
        public MsoGradientColorType GradientColorType { get; private set; } = MsoGradientColorType.msoGradientColorMixed;
        public MsoGradientStyle GradientStyle { get; private set; } = MsoGradientStyle.msoGradientMixed;
        public int GradientVariant { get; private set; }
        public float GradientDegree { get; private set; }
        public MsoPresetGradientType PresetGradientType { get; private set; } = MsoPresetGradientType.msoPresetGradientMixed;
        public GradientStops GradientStops { get { return this; } }

        public void Solid()
        {
            Type = MsoFillType.msoFillSolid;
            Visible = MsoTriState.msoTrue;
        }

        public void OneColorGradient(MsoGradientStyle Style, int Variant, float Degree)
        {
            Gradient(MsoGradientColorType.msoGradientOneColor, Style, Variant);
            GradientDegree = Degree;
        }

        public void TwoColorGradient(MsoGradientStyle Style, int Variant) { Gradient(MsoGradientColorType.msoGradientTwoColors, Style, Variant); }

        public void PresetGradient(MsoGradientStyle Style, int Variant, MsoPresetGradientType PresetGradientType)
        {
            Gradient(MsoGradientColorType.msoGradientPresetColors, Style, Variant);
            this.PresetGradientType = PresetGradientType;
        }

        private void Gradient(MsoGradientColorType colorType, MsoGradientStyle style, int variant)
        {
            Type = MsoFillType.msoFillGradient;
            Visible = MsoTriState.msoTrue;
            GradientColorType = colorType;
            GradientStyle = style;
            GradientVariant = variant;
            stops.Clear();
            stops.Add(new GradientStopImpl(Fore.RGB, 0, 0));
            stops.Add(new GradientStopImpl(Back.RGB, 1, 0));
        }

        int GradientStops.Count { get { return stops.Count; } }
        GradientStop GradientStops.this[int Index] { get { return stops[Index - 1]; } }

        void GradientStops.Insert(int RGB, float Position, float Transparency, int Index)
        {
            GradientStopImpl stop = new GradientStopImpl(RGB, Position, Transparency);
            if (Index < 1 || Index > stops.Count) stops.Add(stop);
            else stops.Insert(Index - 1, stop);
        }

        void GradientStops.Delete(int Index) { stops.RemoveAt(Index < 1 ? stops.Count - 1 : Index - 1); }
        IEnumerator IEnumerable.GetEnumerator() { return stops.GetEnumerator(); }
    }

    internal class GradientStopImpl : GradientStop
    {
        private readonly ColorFormatImpl color;

        public GradientStopImpl(int rgb, float position, float transparency)
        {
            color = new ColorFormatImpl(rgb);
            Position = position;
            Transparency = transparency;
        }

        public ColorFormat Color { get { return color; } }
        public float Position { get; set; }
        public float Transparency { get; set; }
    }

    internal class LineFormatImpl : LineFormat
    {
        internal readonly ColorFormatImpl Fore = new ColorFormatImpl(0x86522F);

        public MsoTriState Visible { get; set; } = MsoTriState.msoFalse;
        public float Weight { get; set; } = 0.75f;
        public ColorFormat ForeColor { get { return Fore; } }
        public MsoArrowheadStyle BeginArrowheadStyle { get; set; } = MsoArrowheadStyle.msoArrowheadNone;
        public MsoArrowheadStyle EndArrowheadStyle { get; set; } = MsoArrowheadStyle.msoArrowheadNone;
    }

    internal class AdjustmentsImpl : Adjustments
    {
        private readonly List<float> values;

        public AdjustmentsImpl(List<float> values) { this.values = values; }

        public int Count { get { return values.Count; } }

        public float this[int Index]
        {
            get { return values[Check(Index)]; }
            set { values[Check(Index)] = value; }
        }

        private int Check(int index)
        {
            if (index < 1 || index > values.Count) throw new ArgumentException("Adjustments.Item : Index out of range.");
            return index - 1;
        }
    }

    internal class ActionSettingsImpl : ActionSettings
    {
        private readonly ActionSettingImpl click = new ActionSettingImpl(), over = new ActionSettingImpl();

        public ActionSetting this[PpMouseActivation Index] { get { return Index == PpMouseActivation.ppMouseOver ? over : click; } }

        internal void Save(XElement el)
        {
            foreach (var pair in new[] { Tuple.Create("click", click), Tuple.Create("over", over) })
                if (pair.Item2.Action != PpActionType.ppActionNone)
                    el.Add(new XElement("action", X.A("on", pair.Item1), X.A("type", pair.Item2.Action),
                        X.A("address", pair.Item2.Address), X.A("subAddress", pair.Item2.SubAddress)));
        }

        internal void Load(XElement el)
        {
            foreach (XElement action in el.Elements("action"))
            {
                ActionSettingImpl setting = X.Str(action, "on") == "over" ? over : click;
                setting.Action = X.E(action, "type", PpActionType.ppActionNone);
                setting.Address = X.Str(action, "address");
                setting.SubAddress = X.Str(action, "subAddress");
            }
        }
    }

    internal class ActionSettingImpl : ActionSetting, Hyperlink
    {
        public PpActionType Action { get; set; } = PpActionType.ppActionNone;
        public Hyperlink Hyperlink { get { return this; } }
        public string Address { get; set; } = "";
        public string SubAddress { get; set; } = "";
    }
}
