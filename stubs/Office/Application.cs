// Stand-in for PowerPoint's object model (Microsoft.Office.Interop.PowerPoint): the application, its events,
// document windows and the selection. Every Application/ApplicationClass of a process shares one state, like the
// one running PowerPoint.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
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

    internal class FileDialogsImpl : ApplicationFileDialogs
    {
        public FileDialog this[MsoFileDialogType Type] { get { return new FileDialogImpl(Type); } }
    }

    /// <summary>No dialog is shown: the "user" picks the file named by CORAL_PPT_SAVEAS, or cancels.</summary>
    internal class FileDialogImpl : FileDialog
    {
        private readonly MsoFileDialogType type;

        public FileDialogImpl(MsoFileDialogType type)
        {
            this.type = type;
            InitialFileName = "";
        }

        public string Title { get; set; }
        public string InitialFileName { get; set; }

        public int Show()
        {
            string chosen = Environment.GetEnvironmentVariable("CORAL_PPT_SAVEAS");
            if (string.IsNullOrEmpty(chosen)) return 0;
            InitialFileName = chosen;
            return -1;
        }

        public void Execute()
        {
            // Only a Save As dialog can be executed here, and any other type throws
            // NotImplementedException, whereas PowerPoint also carries out the action of an Open
            // dialog.
            if (type != MsoFileDialogType.msoFileDialogSaveAs) throw new NotImplementedException();
            AppState.App.ActivePresentation.SaveAs(InitialFileName);
        }
    }

    internal class DocumentWindowImpl : DocumentWindow, View, Selection
    {
        private readonly PresentationImpl pres;
        internal List<SlideImpl> SelectedSlides = new List<SlideImpl>();
        internal List<ShapeImpl> SelectedShapes = new List<ShapeImpl>();

        public DocumentWindowImpl(PresentationImpl pres)
        {
            this.pres = pres;
        }

        public Application Application { get { return AppState.App; } }
        public Presentation Presentation { get { return pres; } }
        public Selection Selection { get { return this; } }
        public View View { get { return this; } }
        public string Caption { get { return pres.Name; } }
        /// <summary>
        /// This is always 0 here, unlike PowerPoint, which gives the handle of the document window.
        /// </summary>
        public int HWND { get { return 0; } }
        public void Activate() { AppState.Activate(pres); }
        public void Close() { pres.Close(); }

        object View.Slide
        {
            get
            {
                if (SelectedSlides.Count == 0) throw new COMException("View.Slide : Invalid request.  No slide is shown.");
                return SelectedSlides[0];
            }
            set { Select((SlideImpl)value, null, true); }
        }

        public void GotoSlide(int Index) { Select((SlideImpl)pres.Slides[Index], null, true); }

        /// <summary>Selects a slide (and a shape on it, or none), as a click in the window would.</summary>
        internal void Select(SlideImpl slide, ShapeImpl shape, bool replace)
        {
            bool slidesChanged = SelectedSlides.Count != 1 || SelectedSlides[0] != slide;
            SelectedSlides = new List<SlideImpl> { slide };
            if (replace || slidesChanged) SelectedShapes = new List<ShapeImpl>();
            if (shape != null) SelectedShapes.Add(shape);
            AppState.SelectionChanged(this, slidesChanged);
        }

        internal void Forget(SlideImpl slide, ShapeImpl shape)
        {
            SelectedSlides.Remove(slide);
            SelectedShapes.RemoveAll(s => s == shape || s.Slide == slide);
        }

        PpSelectionType Selection.Type
        {
            get
            {
                return SelectedShapes.Count > 0 ? PpSelectionType.ppSelectionShapes
                    : SelectedSlides.Count > 0 ? PpSelectionType.ppSelectionSlides : PpSelectionType.ppSelectionNone;
            }
        }

        SlideRange Selection.SlideRange
        {
            get
            {
                if (SelectedSlides.Count == 0) throw new COMException("Selection (unknown member) : Invalid request.  Nothing appropriate is currently selected.");
                return new SlideRangeImpl(SelectedSlides);
            }
        }

        ShapeRange Selection.ShapeRange
        {
            get
            {
                if (SelectedShapes.Count == 0) throw new COMException("Selection (unknown member) : Invalid request.  Nothing appropriate is currently selected.");
                return new ShapeRangeImpl(SelectedShapes);
            }
        }

        TextRange Selection.TextRange
        {
            // This always throws, even while shapes are selected, because no text can be selected
            // in this stub; PowerPoint returns the selected text when there is some.
            get { throw new COMException("Selection (unknown member) : Invalid request.  No text is selected."); }
        }

        public void Unselect()
        {
            SelectedShapes = new List<ShapeImpl>();
            AppState.SelectionChanged(this, false);
        }
    }

    internal class DocumentWindowsImpl : DocumentWindows
    {
        private readonly List<DocumentWindow> windows;

        public DocumentWindowsImpl(IEnumerable<DocumentWindow> windows) { this.windows = windows.ToList(); }

        public int Count { get { return windows.Count; } }
        public DocumentWindow this[int Index] { get { return windows[Index - 1]; } }
        public IEnumerator GetEnumerator() { return windows.GetEnumerator(); }
    }
}
