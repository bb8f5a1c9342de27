// Stand-in for PowerPoint's object model (Microsoft.Office.Interop.PowerPoint): the application, its events,
// document windows and the selection. Every Application/ApplicationClass of a process shares one state, like the
// one running PowerPoint.
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public delegate void EApplication_WindowSelectionChangeEventHandler(Selection Sel);
    public delegate void EApplication_WindowActivateEventHandler(Presentation Pres, DocumentWindow Wn);
    public delegate void EApplication_WindowDeactivateEventHandler(Presentation Pres, DocumentWindow Wn);
    public delegate void EApplication_PresentationOpenEventHandler(Presentation Pres);
    public delegate void EApplication_AfterPresentationOpenEventHandler(Presentation Pres);
    public delegate void EApplication_NewPresentationEventHandler(Presentation Pres);
    public delegate void EApplication_PresentationCloseEventHandler(Presentation Pres);
    public delegate void EApplication_PresentationSaveEventHandler(Presentation Pres);
    public delegate void EApplication_PresentationNewSlideEventHandler(Slide Sld);
    public delegate void EApplication_SlideSelectionChangedEventHandler(SlideRange SldRange);

    public interface _Application
    {
        Presentation ActivePresentation { get; }
        Presentations Presentations { get; }
        DocumentWindow ActiveWindow { get; }
        DocumentWindows Windows { get; }
        SlideShowWindows SlideShowWindows { get; }
        CommandBars CommandBars { get; }
        ApplicationFileDialogs FileDialog { get; }
        int HWND { get; }
        string Version { get; }
        string Name { get; }
        float Left { get; set; }
        float Top { get; set; }
        float Width { get; set; }
        float Height { get; set; }
        PpWindowState WindowState { get; set; }
        MsoTriState Visible { get; set; }
        void Quit();
    }

    public interface EApplication_Event
    {
        event EApplication_WindowSelectionChangeEventHandler WindowSelectionChange;
        event EApplication_WindowActivateEventHandler WindowActivate;
        event EApplication_WindowDeactivateEventHandler WindowDeactivate;
        event EApplication_PresentationOpenEventHandler PresentationOpen;
        event EApplication_AfterPresentationOpenEventHandler AfterPresentationOpen;
        event EApplication_NewPresentationEventHandler NewPresentation;
        event EApplication_PresentationCloseEventHandler PresentationClose;
        event EApplication_PresentationSaveEventHandler PresentationSave;
        event EApplication_PresentationNewSlideEventHandler PresentationNewSlide;
        event EApplication_SlideSelectionChangedEventHandler SlideSelectionChanged;
    }

    [ComImport, Guid("91493442-5A91-11CF-8700-00AA0060263B"), CoClass(typeof(ApplicationClass))]
    public interface Application : _Application, EApplication_Event
    {
    }

    /// <summary>The indexed property Application.FileDialog[MsoFileDialogType].</summary>
    public interface ApplicationFileDialogs
    {
        FileDialog this[MsoFileDialogType Type] { get; }
    }

    public interface DocumentWindow
    {
        Application Application { get; }
        Presentation Presentation { get; }
        Selection Selection { get; }
        View View { get; }
        string Caption { get; }
        int HWND { get; }
        void Activate();
        void Close();
    }

    public interface DocumentWindows : IEnumerable
    {
        int Count { get; }
        DocumentWindow this[int Index] { get; }
    }

    public interface View
    {
        object Slide { get; set; }
        void GotoSlide(int Index);
    }

    public enum PpSelectionType { ppSelectionNone = 0, ppSelectionSlides = 1, ppSelectionShapes = 2, ppSelectionText = 3 }

    public interface Selection
    {
        PpSelectionType Type { get; }
        SlideRange SlideRange { get; }
        ShapeRange ShapeRange { get; }
        TextRange TextRange { get; }
        void Unselect();
    }
}
