/*
 * Runs a dialog of the add-in chosen on the command line. Main copies the presentation's path,
 * file name, settings folder and the optional slide and template ids into Globals. It builds the
 * class named by the fourth argument through its parameterless constructor by reflection and, if
 * that is a Form, shows it modally over PowerPoint's window. Some classes name a class to run
 * next, and a publish wizard that ended with Yes publishes through PublishTo, which may name one
 * too; that follow-up class is run the same way, once.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using TelbeTra.Base;
using TelbeTra.Util;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Win32;
using Application = System.Windows.Forms.Application;


namespace TelbeTra
{
    /// <summary>
    /// Main class of the framework.  Analyses the command line arguments and
    /// decides which control is loaded.  

    /// This is simulating COM behaviour.  Using the reflection API, we created
    /// a component, instantiate it and uses the InvokeMember of the type.
    /// </summary>

    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Check if customer's license has expired
            string licStatus = LicenseChecker.checkLicense();
            // Anything other than "OK" from the license check ends the program before any dialog
            // is built.
            if (licStatus != "OK")
            {
                return;
            }

            bool publish = false;
            string publishLoc = "";
            DialogResult dlgRes = DialogResult.None;
            string strNextFunctionToCall = "";

            // for message box ownership
            Form frmParent = null;

            // Resolving issue of PPT getting minimized
            bool chkToResetWindow = false;
            //Get reference to already open PPT
            ApplicationClass oPPTApp = new ApplicationClass();
            // Remembered so that, after the narration dialogs, the finally block can put
            // PowerPoint's window back the way it was.
            PpWindowState ePrviousState = oPPTApp.WindowState;

            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // Argument positions: 0 path, 1 file name, 2 settings folder, 3 class name, 5
                // slide id, 6 template id; with fewer than four arguments the indexing throws and
                // the general catch shows the error.
                Globals.PPTFILEPATH = args[0];
                Globals.PPTFILENAME = args[1];
                Globals.PPTJUPFILEFOLDER = args[2];
                // Slide id is 0 when there is no sixth argument; a non-numeric one makes int.Parse
                // throw, and the error is shown.
                if (args.Length >= 6)
                    Globals.SELECTEDSLIDEID = int.Parse(args[5]);
                else
                    Globals.SELECTEDSLIDEID = 0;

                if (args.Length >= 7)
                    Globals.TEMPLATEID = args[6];

                // The name is relative to the TelbeTra namespace, e.g. "Util.PublishToWeb"
                // resolves to TelbeTra.Util.PublishToWeb; an unknown name gives null and the next
                // call throws into the general catch.
                Type type = Type.GetType("TelbeTra." + args[3]);

                System.Reflection.ConstructorInfo ctor = type.GetConstructor(new Type[] { });
                if (args[3] == "PublishWizard")
                {
                    publish = true;
                }
                if (args[3].Equals("ImportNarration") || args[3].Equals("SyncTimings") || args[3].Equals("RecordNarration"))
                {
                    chkToResetWindow = true;
                }
                object instance = ctor.Invoke(new object[] { });

                // These publishing classes name a follow-up class in strCallFunctionNext, which
                // the second run below starts.
                if (type == Type.GetType("TelbeTra.Util.PublishToWeb"))
                    strNextFunctionToCall = (instance as PublishToWeb).pt.strCallFunctionNext;
                else if (type == Type.GetType("TelbeTra.Util.PublishToLMS"))
                    strNextFunctionToCall = (instance as PublishToLMS).pt.strCallFunctionNext;
                else if (type == Type.GetType("TelbeTra.Util.PreviewPresentation"))
                    strNextFunctionToCall = (instance as PreviewPresentation).strCallFunctionNext;

                if (instance is Form)
                {
                    frmParent = (Form)instance;
                    System.Windows.Forms.NativeWindow nw = new NativeWindow();
                    try
                    {

                        // Wrapping PowerPoint's window handle makes PowerPoint the owner of the
                        // modal dialog; releasing it in finally detaches the wrapper from the
                        // window.
                        nw.AssignHandle(new IntPtr(oPPTApp.HWND));
                        dlgRes = frmParent.ShowDialog(nw);
                    }
                    catch (Exception ex) { ErrorMessage.Show(ex); }
                    finally { nw.ReleaseHandle(); }

                    // publishLoc is read only after the wizard has closed, since extPublish sets
                    // it just before closing with Yes.
                    if (publish)
                    {
                        publishLoc = ((PublishWizard)instance).publishLoc;
                    }
                }
            }
            catch (InvalidCastException) { }
            catch (Exception ex)
            {
                ErrorMessage.Show(ex);
            }
            finally
            {
                // Runs whether the dialog succeeded or failed, so the form is closed and disposed
                // and PowerPoint's window state restored in every case.
                Globals.PUBLISH_DONE = true;

                if (frmParent != null)
                {
                    frmParent.Close();
                    frmParent.Dispose();
                }

                // Resolving issue of PPT getting minimized
                if (chkToResetWindow == true)
                    oPPTApp.WindowState = ePrviousState;
            }

            if (publish)
            {
                // Only a wizard that ended with Yes publishes, into the folder it confirmed;
                // PublishTo may then name a next class as well.
                if (dlgRes == DialogResult.Yes)
                {
                    Type publishToType = Type.GetType("TelbeTra.Util.PublishTo");

                    try
                    {
                        System.Reflection.ConstructorInfo ctor = publishToType.GetConstructor(new Type[] { publishLoc.GetType(), (false).GetType() });
                        object instance = ctor.Invoke(new object[] { publishLoc, false });

                        strNextFunctionToCall = (instance as PublishTo).strCallFunctionNext;
                    }
                    catch (System.Reflection.TargetInvocationException ex) { ErrorMessage.Show(ex.InnerException ?? ex); }
                }
            }

            // The follow-up class runs like the first, from the same arguments with args[3]
            // replaced, but only once and without restoring PowerPoint's window state.
            if (strNextFunctionToCall != "")
            {
                args[3] = strNextFunctionToCall;

                try
                {
                    Globals.PPTFILEPATH = args[0];
                    Globals.PPTFILENAME = args[1];
                    Globals.PPTJUPFILEFOLDER = args[2];
                    if (args.Length >= 6)
                        Globals.SELECTEDSLIDEID = int.Parse(args[5]);
                    else
                        Globals.SELECTEDSLIDEID = 0;

                    if (args.Length >= 7)
                        Globals.TEMPLATEID = args[6];

                    Type type = Type.GetType("TelbeTra." + args[3]);

                    System.Reflection.ConstructorInfo ctor = type.GetConstructor(new Type[] { });
                    object instance = ctor.Invoke(new object[] { });

                    if (instance is Form)
                    {
                        frmParent = (Form)instance;
                        System.Windows.Forms.NativeWindow nw = new NativeWindow();
                        try
                        {
                            nw.AssignHandle(new IntPtr(oPPTApp.HWND));
                            dlgRes = frmParent.ShowDialog(nw);
                        }
                        finally { nw.ReleaseHandle(); }
                    }
                }
                catch (InvalidCastException) { }
                catch (Exception ex)
                {
                    ErrorMessage.Show(ex);
                }
                finally
                {
                    Globals.PUBLISH_DONE = true;

                    if (frmParent != null)
                    {
                        frmParent.Close();
                        frmParent.Dispose();
                    }
                }
            }
        }
    }

}
