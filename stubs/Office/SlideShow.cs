// Stand-in for PowerPoint's object model (Microsoft.Office.Interop.PowerPoint): slide show settings, slide show
// windows and their views (no show is drawn: the view keeps the current slide and the state).
using System;
using System.Collections;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public interface SlideShowSettings
    {
        PpSlideShowAdvanceMode AdvanceMode { get; set; }
        PpSlideShowRangeType RangeType { get; set; }
        PpSlideShowType ShowType { get; set; }
        int StartingSlide { get; set; }
        int EndingSlide { get; set; }
        SlideShowWindow Run();
    }

    public interface SlideShowWindows : IEnumerable
    {
        int Count { get; }
        SlideShowWindow this[int Index] { get; }
    }

    public interface SlideShowWindow
    {
        Presentation Presentation { get; }
        SlideShowView View { get; }
        int HWND { get; }
        void Activate();
    }

    public interface SlideShowView
    {
        PpSlideShowState State { get; set; }
        Slide Slide { get; }
        int CurrentShowPosition { get; }
        void GotoSlide(int Index, MsoTriState ResetSlide = MsoTriState.msoTrue);
        void Next();
        void Previous();
        void Exit();
    }
}
