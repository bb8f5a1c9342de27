// Stand-in for PowerPoint's object model (Microsoft.Office.Interop.PowerPoint): ApplicationClass, the class behind
// `new Application()`. Every instance is a thin view of one shared state.
using System;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class ApplicationClass : Application
    {
        public Presentation ActivePresentation { get { throw new NotImplementedException(); } }
        public Presentations Presentations { get { throw new NotImplementedException(); } }
        public DocumentWindow ActiveWindow { get { throw new NotImplementedException(); } }
        public DocumentWindows Windows { get { throw new NotImplementedException(); } }
        public SlideShowWindows SlideShowWindows { get { throw new NotImplementedException(); } }
        public CommandBars CommandBars { get { throw new NotImplementedException(); } }
        public ApplicationFileDialogs FileDialog { get { throw new NotImplementedException(); } }
        public int HWND { get { return 0; } }
        public string Version { get { return Environment.GetEnvironmentVariable("CORAL_PPT_VERSION") ?? "12.0"; } }
        public string Name { get { return "Microsoft PowerPoint"; } }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public PpWindowState WindowState { get; set; }
        public MsoTriState Visible { get; set; }
        public void Quit() { }
        public event EApplication_WindowSelectionChangeEventHandler WindowSelectionChange;
        public event EApplication_WindowActivateEventHandler WindowActivate;
        public event EApplication_WindowDeactivateEventHandler WindowDeactivate;
        public event EApplication_PresentationOpenEventHandler PresentationOpen;
        public event EApplication_AfterPresentationOpenEventHandler AfterPresentationOpen;
        public event EApplication_NewPresentationEventHandler NewPresentation;
        public event EApplication_PresentationCloseEventHandler PresentationClose;
        public event EApplication_PresentationSaveEventHandler PresentationSave;
        public event EApplication_PresentationNewSlideEventHandler PresentationNewSlide;
        public event EApplication_SlideSelectionChangedEventHandler SlideSelectionChanged;
    }
}
