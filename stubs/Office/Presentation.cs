// Stand-in for PowerPoint's object model (Microsoft.Office.Interop.PowerPoint): presentations, tags, page setup,
// masters and layouts, and the stand-in's own presentation file (plain XML, read by Presentations.Open and
// written by Presentation.Save/SaveAs).
using System;
using System.Collections;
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
}
