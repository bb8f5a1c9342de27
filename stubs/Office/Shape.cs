// Stand-in for PowerPoint's object model (Microsoft.Office.Interop.PowerPoint): shapes, shape collections and
// ranges, and the formats hung on a shape (fill, line, colour, OLE object, link, sound, table, diagram...).
using System;
using System.Collections;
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
}
