// Stand-in for PowerPoint's object model (Microsoft.Office.Interop.PowerPoint): ApplicationClass, the class behind
// `new Application()`, and the one state that all its instances of a process share (the running PowerPoint).
// Environment: CORAL_PPT_VERSION sets Version (default "12.0"); CORAL_PPT_OPEN lists the open presentation files
// ('|'-separated, the last one active) for child processes; CORAL_PPT_SAVEAS is the file a user would pick in the
// Save As dialog (without it, the dialog is cancelled).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class ApplicationClass : Application
    {
        public ApplicationClass()
        {
            AppState.Start(this);
        }

        public Presentation ActivePresentation
        {
            get
            {
                if (AppState.Active == null)
                    throw new COMException("Application (unknown member) : Invalid request.  There is no active presentation.");
                return AppState.Active;
            }
        }

        public Presentations Presentations { get { return AppState.PresentationList; } }

        public DocumentWindow ActiveWindow
        {
            get
            {
                if (AppState.Active == null || AppState.Active.Window == null)
                    throw new COMException("Application (unknown member) : Invalid request.  There is no currently active document window.");
                return AppState.Active.Window;
            }
        }

        public DocumentWindows Windows
        {
            get { return new DocumentWindowsImpl(AppState.Presentations.Where(p => p.Window != null).Select(p => (DocumentWindow)p.Window)); }
        }

        public SlideShowWindows SlideShowWindows
        {
            get { return new SlideShowWindowsImpl(AppState.Presentations.Where(p => p.ShowWindow != null).Select(p => (SlideShowWindow)p.ShowWindow)); }
        }

        public CommandBars CommandBars { get { return AppState.CommandBars; } }
        public ApplicationFileDialogs FileDialog { get { return new FileDialogsImpl(); } }
        /// <summary>
        /// This is always 0 here, unlike PowerPoint, which gives the handle of its main window.
        /// </summary>
        public int HWND { get { return 0; } }
        public string Version { get { return Environment.GetEnvironmentVariable("CORAL_PPT_VERSION") ?? "12.0"; } }
        public string Name { get { return "Microsoft PowerPoint"; } }
        /// <summary>
        /// These only store values in the shared state, so setting them moves or shows no window,
        /// unlike PowerPoint, where they change the application window itself.
        /// </summary>
        public float Left { get { return AppState.Left; } set { AppState.Left = value; } }
        public float Top { get { return AppState.Top; } set { AppState.Top = value; } }
        public float Width { get { return AppState.Width; } set { AppState.Width = value; } }
        public float Height { get { return AppState.Height; } set { AppState.Height = value; } }
        public PpWindowState WindowState { get { return AppState.WindowState; } set { AppState.WindowState = value; } }
        public MsoTriState Visible { get { return AppState.Visible; } set { AppState.Visible = value; } }

        /// <summary>
        /// Quit only closes each open presentation, so the shared state, its stored window settings
        /// and its event handlers survive, and later calls keep working. In PowerPoint, Quit ends
        /// the application.
        /// </summary>
        public void Quit()
        {
            foreach (PresentationImpl p in AppState.Presentations.ToList()) p.Close();
        }

        public event EApplication_WindowSelectionChangeEventHandler WindowSelectionChange { add { AppState.WindowSelectionChange += value; } remove { AppState.WindowSelectionChange -= value; } }
        public event EApplication_WindowActivateEventHandler WindowActivate { add { AppState.WindowActivate += value; } remove { AppState.WindowActivate -= value; } }
        public event EApplication_WindowDeactivateEventHandler WindowDeactivate { add { AppState.WindowDeactivate += value; } remove { AppState.WindowDeactivate -= value; } }
        public event EApplication_PresentationOpenEventHandler PresentationOpen { add { AppState.PresentationOpen += value; } remove { AppState.PresentationOpen -= value; } }
        public event EApplication_AfterPresentationOpenEventHandler AfterPresentationOpen { add { AppState.AfterPresentationOpen += value; } remove { AppState.AfterPresentationOpen -= value; } }
        public event EApplication_NewPresentationEventHandler NewPresentation { add { AppState.NewPresentation += value; } remove { AppState.NewPresentation -= value; } }
        public event EApplication_PresentationCloseEventHandler PresentationClose { add { AppState.PresentationClose += value; } remove { AppState.PresentationClose -= value; } }
        public event EApplication_PresentationSaveEventHandler PresentationSave { add { AppState.PresentationSave += value; } remove { AppState.PresentationSave -= value; } }
        public event EApplication_PresentationNewSlideEventHandler PresentationNewSlide { add { AppState.PresentationNewSlide += value; } remove { AppState.PresentationNewSlide -= value; } }
        public event EApplication_SlideSelectionChangedEventHandler SlideSelectionChanged { add { AppState.SlideSelectionChanged += value; } remove { AppState.SlideSelectionChanged -= value; } }
    }

    /// <summary>The state of the one "running PowerPoint" of this process.</summary>
    internal static class AppState
    {
        internal const string OpenVariable = "CORAL_PPT_OPEN";
        internal static readonly List<PresentationImpl> Presentations = new List<PresentationImpl>();
        internal static readonly PresentationsImpl PresentationList = new PresentationsImpl();
        internal static readonly CommandBarsImpl CommandBars = new CommandBarsImpl();
        internal static PresentationImpl Active;
        internal static float Left, Top, Width = 960, Height = 720;
        internal static PpWindowState WindowState = PpWindowState.ppWindowNormal;
        internal static MsoTriState Visible = MsoTriState.msoTrue;
        internal static int Untitled;
        private static ApplicationClass app;

        internal static EApplication_WindowSelectionChangeEventHandler WindowSelectionChange;
        internal static EApplication_WindowActivateEventHandler WindowActivate;
        internal static EApplication_WindowDeactivateEventHandler WindowDeactivate;
        internal static EApplication_PresentationOpenEventHandler PresentationOpen;
        internal static EApplication_AfterPresentationOpenEventHandler AfterPresentationOpen;
        internal static EApplication_NewPresentationEventHandler NewPresentation;
        internal static EApplication_PresentationCloseEventHandler PresentationClose;
        internal static EApplication_PresentationSaveEventHandler PresentationSave;
        internal static EApplication_PresentationNewSlideEventHandler PresentationNewSlide;
        internal static EApplication_SlideSelectionChangedEventHandler SlideSelectionChanged;

        internal static Application App { get { return app ?? new ApplicationClass(); } }

        /// <summary>The first ApplicationClass of the process opens what the parent process had open.</summary>
        internal static void Start(ApplicationClass instance)
        {
            if (app != null) return;
            app = instance;
            string open = Environment.GetEnvironmentVariable(OpenVariable);
            if (string.IsNullOrEmpty(open)) return;
            foreach (string path in open.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                if (File.Exists(path)) PresentationList.Open(path);
        }

        /// <summary>Records the open presentation files for child processes, the active one last.</summary>
        internal static void RecordOpen()
        {
            IEnumerable<PresentationImpl> saved = Presentations.Where(p => p.FullPath != null);
            if (Active != null && Active.FullPath != null) saved = saved.Where(p => p != Active).Concat(new[] { Active });
            string value = string.Join("|", saved.Select(p => p.FullPath).ToArray());
            Environment.SetEnvironmentVariable(OpenVariable, value.Length == 0 ? null : value);
        }

        internal static void Activate(PresentationImpl pres)
        {
            if (Active == pres) return;
            PresentationImpl old = Active;
            Active = pres;
            RecordOpen();
            if (old != null && old.Window != null && WindowDeactivate != null) WindowDeactivate(old, old.Window);
            if (pres != null && pres.Window != null && WindowActivate != null) WindowActivate(pres, pres.Window);
            CommandBars.RaiseUpdate();
        }

        internal static void SelectionChanged(DocumentWindowImpl window, bool slidesChanged)
        {
            if (slidesChanged && SlideSelectionChanged != null) SlideSelectionChanged(new SlideRangeImpl(window.SelectedSlides));
            if (WindowSelectionChange != null) WindowSelectionChange(window.Selection);
            CommandBars.RaiseUpdate();
        }

        internal static MsoTriState Tri(bool value) { return value ? MsoTriState.msoTrue : MsoTriState.msoFalse; }
        internal static bool Is(MsoTriState value) { return value == MsoTriState.msoTrue || value == MsoTriState.msoCTrue; }
    }
}
