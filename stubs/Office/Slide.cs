// Stand-in for PowerPoint's object model (Microsoft.Office.Interop.PowerPoint): slides, slide ranges, transitions
// and the export of a slide as an image (System.Drawing: blank background, shape boxes and text).
using System;
using System.Collections;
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
}
