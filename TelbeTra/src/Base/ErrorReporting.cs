/*
 * Turns an exception into a message box for the user, and for errors it does not recognise it also
 * appends a formatted report to a log file. ErrorMessage.Show compares the exception's exact
 * runtime type against a fixed sequence of branches: thread exceptions, conversion errors, COM
 * errors, control-creation failures, FTP, microphone, screen capture, wrapped invocation errors
 * and Coral errors. Most matches show a localized message and return. Some are dropped silently,
 * and a few unmatched sub-cases fall through to the next branch. Whatever is left reaches a
 * fallback that shows either the raw message or the path returned by ErrorLog.Write, which builds
 * its text with ErrorLog.FormErrorMessage. Every dialog is owned by a NativeWindow attached to
 * PowerPoint's main window, and that handle is released when Show finishes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using ppt2swf.utils;
using TelbeTra.Exceptions;
using Microsoft.Office.Interop.PowerPoint;
using TelbeTra.Util;
using System.Threading;
using System.Reflection;
using System.Runtime.InteropServices;
using log4net;

namespace TelbeTra.Base
{
    /// <summary>
    /// Static entry point for reporting exceptions and holds no state, so each call creates and
    /// releases its own owner window.
    /// </summary>
    public class ErrorMessage
    {
        /// <summary>
        /// Passes false, so exceptions that no branch matches are logged and the user is shown the
        /// log file path rather than the raw message.
        /// </summary>
        public static void Show(Exception err)
        {
            ErrorMessage.Show(err, false);
        }

        /// <summary>
        /// bForceNotUnknownError only affects the final fallback. When true, err.Message is shown
        /// directly and nothing is logged; when false, the error log is written first and its path
        /// is shown.
        /// </summary>
        public static void Show(Exception err, bool bForceNotUnknownError)
        {
            // Created before the try so that the finally block can always release it, and so the
            // catch blocks can still use it as an owner when PowerPoint cannot be reached.
            System.Windows.Forms.NativeWindow nw2 = new System.Windows.Forms.NativeWindow();

            //  This method has had changes in it to prevent error loops
            try
            {
                    //  catch certain exceptions that should not be
                    //  displayed to the user
                    ApplicationClass pptApp = new ApplicationClass();
                    // Attaching PowerPoint's main window handle makes every dialog below a child
                    // of PowerPoint. If this COM call throws, control jumps to the catch block,
                    // which shows an unlogged message instead.
                    nw2.AssignHandle((IntPtr)pptApp.HWND);

                    // Branches compare with ==, not 'is', so a subclass of any listed type matches
                    // no branch and ends at the generic fallback.
                    Type T = err.GetType();

                    if (T == typeof(System.Threading.ThreadAbortException) ||
                        T == typeof(System.Threading.ThreadInterruptedException) ||
                        T == typeof(System.Threading.ThreadStateException))
                    {
                        //  DO NOT SHOW ERROR ON THESE EXCEPTIONS
                        return;

                    }

                    // Conversion errors carry a language message key in Code and format arguments
                    // in Params.
                    if (T == typeof(ppt2swf.utils.ConversionException))
                    {
                        ppt2swf.utils.ConversionException ex = (ppt2swf.utils.ConversionException)err;
                        // The thread/abort filter runs only when at least one parameter exists; an
                        // empty Params array skips it.
                        if (ex.Params.Length > 0)
                        {
                            // A first parameter containing 'thread' or 'abort' in any casing is
                            // suppressed like a thread exception. For example, 'Thread was being
                            // aborted.' lowercases to text containing both words, so the method
                            // returns without a dialog.
                            if (ex.Params[0].ToLower().Contains("thread") || ex.Params[0].ToLower().Contains("abort"))
                            {
                                return;
                            }
                        }

                        // CompileError reads Params[0] without the length check above, so it
                        // relies on at least one parameter being present.
                        if (ex.Code == "CompileError")
                        {
                            // The wrapper's message is the first parameter and its inner exception
                            // is the original, so the log records both while the user only sees
                            // the log path.
                            Exception hidden = new Exception(ex.Params[0],ex);
                            MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw2),
                                String.Format(Globals.LANGUAGELOADER.GetMessageValue("UnexpectedErrorLogged"), ErrorLog.Write(hidden)),
                                Constants.FULLPRODUCTNAME, MessageBoxButtons.OK);
                        }
                        else if (ex.Code == "UserCancelled")
                        {
                            //  ignore
                        }
                        else
                        {
                            // Any other code is used as the message key, and Params fill its
                            // placeholders. For example, a message 'Cannot open {0}' with one file
                            // name in Params shows that name in place of {0}.
                            MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw2),
                                String.Format(Globals.LANGUAGELOADER.GetMessageValue(ex.Code), ex.Params),
                                Constants.FULLPRODUCTNAME, MessageBoxButtons.OK);
                        }

                        // Every ConversionException ends here, so none of them reaches the generic
                        // logging fallback.
                        return;
                    }

                    // COM errors are distinguished by text in their Message, not by an error code
                    // property.
                    if (T == typeof(System.Runtime.InteropServices.COMException))
                    {
                        // Class-not-registered is reported with the FlashNotInstalledError
                        // message, formatted with the full product name.
                        if (err.Message.Contains("REGDB_E_CLASSNOTREG"))
                        {
                            MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw2),
                                String.Format(Globals.LANGUAGELOADER.GetMessageValue("FlashNotInstalledError"), Constants.FULLPRODUCTNAME),
                                Constants.FULLPRODUCTNAME,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);

                            return;
                        }
                        else if (err.Message.Contains("80010001"))
                        {
                            //  0x80010001 and CALL_E_CANTCALLOUTONINPUTSYNCCALL  
                            MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw2), String.Format(Globals.LANGUAGELOADER.GetMessageValue("PPTIsBusyKindlyTryAgain"), Constants.PRODUCTNAME),
                                Constants.FULLPRODUCTNAME, MessageBoxButtons.OK);
                        }
                        else
                        {
                            // Other COM errors are logged, and the dialog gives the user the log
                            // file path.
                            MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw2), String.Format(Globals.LANGUAGELOADER.GetMessageValue("UnexpectedErrorLogged"), ErrorLog.Write(err)),
                                Constants.FULLPRODUCTNAME, MessageBoxButtons.OK);
                        }
                        return;
                    }

                    // Recognised only by stack trace text, so this branch matches a
                    // FileNotFoundException raised while an ActiveX host creates its control
                    // without a license.
                    if (T == typeof(System.IO.FileNotFoundException) 
                        && err.StackTrace.Contains("UnsafeNativeMethods.CoCreateInstance(")
                        && err.StackTrace.Contains("AxHost.CreateWithoutLicense"))
                    {
                        // Only failures inside the PreviewSlide or PreviewPresentation
                        // constructors get this message. Other matches continue down the chain and
                        // end at the generic fallback.
                        if (err.StackTrace.Contains("TelbeTra.Util.PreviewSlide..ctor()")
                            || err.StackTrace.Contains("TelbeTra.Util.PreviewPresentation..ctor()"))
                        {
                            MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw2),

                                String.Format(Globals.LANGUAGELOADER.GetMessageValue("FlashNotInstalledError"), Constants.FULLPRODUCTNAME),
                                Constants.FULLPRODUCTNAME,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);

                            return;
                        }
                    }

                    //  for FTP
                    if (err.GetType() == typeof(FTPException))
                    {
                        // The FTPException message is itself a language key, so it is looked up
                        // rather than shown as raw text.
                        MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw2), Globals.LANGUAGELOADER.GetMessageValue(err.Message), Constants.FULLPRODUCTNAME, MessageBoxButtons.OK);
                        return;
                    }

                    if (err.GetType() == typeof(MicException))
                    {
                        // Only MIC_DISABLED has its own message; every other MicException type
                        // shares the acquisition error message.
                        switch (((MicException)err).type)
                        {
                            case MicUtil.MicExceptionType.MIC_DISABLED:
                                MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw2), Globals.LANGUAGELOADER.GetMessageValue("MicDisabledByAdmin")
                                    , Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                break;
                            default:
                                MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw2), Globals.LANGUAGELOADER.GetMessageValue("MicAcquisitionError")
                                    , Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                break;
                        }
                        return;
                    }
                    if (err.GetType() == typeof(ScreenCaptureException))
                    {
                        // Shows a fixed message without logging, so the wrapped cause of the
                        // capture failure is not recorded anywhere.
                        MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw2), Globals.LANGUAGELOADER.GetMessageValue("ScreenCaptureError")
                            , Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    // The real error is in InnerException. When none of the patterns below match,
                    // the exception falls through to the generic fallback. A null InnerException
                    // throws here, which ends in the catch block's unlogged message.
                    if (T == typeof(TargetInvocationException))
                    {
                        // A busy PowerPoint inside the wrapped call gets the same message as the
                        // direct COM case above.
                        if (err.InnerException.GetType() == typeof(COMException) &&
                            err.InnerException.Message.Contains("80010001"))
                        {
                            MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw2), String.Format(Globals.LANGUAGELOADER.GetMessageValue("PPTIsBusyKindlyTryAgain"), Constants.PRODUCTNAME),
                                Constants.FULLPRODUCTNAME, MessageBoxButtons.OK);
                            return;
                        }
                        else if ((err.InnerException is AccessViolationException && err.Message.Contains("AxShockwaveFlash")) 
                            || (err.InnerException is COMException && err.InnerException.Message.Contains("REGDB_E_CLASSNOTREG")) 
                            || (err.InnerException is FileNotFoundException && err.InnerException.StackTrace.Contains("AxHost.CreateWithoutLicense") && err.InnerException.StackTrace.Contains("UnsafeNativeMethods.CoCreateInstance"))
                            || err.InnerException is NullReferenceException && (err.InnerException.StackTrace.Contains("PublishToWeb..ctor()") 
                            || err.InnerException.StackTrace.Contains("PublishToLMS..ctor()")) && err.InnerException.StackTrace.Contains("PublishTo..ctor"))
                        {
                            // Four wrapped patterns lead here: an access violation whose outer
                            // message names AxShockwaveFlash, class not registered, an unlicensed
                            // ActiveX creation, or a null reference raised while constructing the
                            // publish forms.
                            MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw2),
                                String.Format(Globals.LANGUAGELOADER.GetMessageValue("FlashNotInstalledError"), Constants.FULLPRODUCTNAME),
                                Constants.FULLPRODUCTNAME,  
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }

                    // Code is the language key. Params is optional, and when it is null the
                    // looked-up text is shown without formatting.
                    if (T == typeof(CoralException))
                    {
                        CoralException ex = (CoralException)err;
                        string strErrMsg = Globals.LANGUAGELOADER.GetMessageValue(ex.Code);
                        if (ex.Params != null)
                            strErrMsg = string.Format(strErrMsg, ex.Params);
                        MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw2), strErrMsg, Constants.FULLPRODUCTNAME, MessageBoxButtons.OK);
                        return;
                    }

                    if (bForceNotUnknownError)
                    {
                        MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw2), err.Message, Constants.FULLPRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        // ErrorLog.Write runs before the dialog is built, so the file exists when
                        // its path is shown. If writing fails, control moves to the catch block.
                        MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw2), String.Format(Globals.LANGUAGELOADER.GetMessageValue("UnexpectedErrorLogged"), ErrorLog.Write(err)),
                            Constants.FULLPRODUCTNAME, MessageBoxButtons.OK);
                    }
            }
            catch (Exception)
            {
                    // Reached when anything above throws, including the PowerPoint lookup or a
                    // failed log write. The report is built in memory only and shown in the
                    // dialog.
                    try
                    {
                        //  if this fails, try to show the error in the message box
                        //  without trying to log it
                        MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw2), String.Format(Globals.LANGUAGELOADER.GetMessageValue("UnexpectedErrorNotLogged"), ErrorLog.FormErrorMessage(err)),
                            Constants.FULLPRODUCTNAME, MessageBoxButtons.OK);
                    }
                    catch (Exception)
                    {
                        // Hard-coded text, because this point is reached only when the language
                        // loader itself failed to supply a message. If the handle was never
                        // attached, the owner here wraps no window.
                        MessageBox.Show(BelmevelUtils.MessageBoxOwner(nw2),
                            "The language file assigned to your system's language cannot be found! Kindly attempt to reinstall.",
                            Constants.FULLPRODUCTNAME, MessageBoxButtons.OK);
                    }
            }
            finally
            {
                // Detaches the PowerPoint handle without closing PowerPoint's window.
                nw2.ReleaseHandle();
            }
        }
    }

    /// <summary>
    /// Builds exception reports and appends them to a per-user text file.
    /// </summary>
    public class ErrorLog
    {

        /// <summary>
        /// Returns the full path of the log file so callers can show it. The writer appends when
        /// the file exists and creates it otherwise. A missing product folder makes the
        /// StreamWriter constructor throw, and ErrorMessage.Show catches that.
        /// </summary>
        public static string Write(Exception ex)
        {
            //  The Administrator should have full control
            //  of the error log directory and file
            //
            //  The application will need write access to
            //  the file, if it exists, and write access
            //  to the directory otherwise

            char bslash = Path.DirectorySeparatorChar;
            string sbs = bslash.ToString();
            // Resolves to <ApplicationData>\<PRODUCTNAME>\error_log.txt, for example under the
            // roaming application data folder of the current user.
            string errFile =
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) +
                    sbs + Constants.PRODUCTNAME + sbs + "error_log.txt";

            using (StreamWriter errLog = new StreamWriter(errFile, File.Exists(errFile)))
            {

                errLog.Write(FormErrorMessage(ex));

                errLog.Close();
            }


            // Turns a file that is missing after the write into an exception, so a caller never
            // displays a path that does not exist.
            if (!File.Exists(errFile))
            {
                throw new Exception();
            }
            return errFile;
        }

        /// <summary>
        /// Builds a CRLF-separated report: timestamp, type name, then the message, stack trace,
        /// inner exception and Data sections, each included only when present. It writes nothing to
        /// disk, so ErrorMessage.Show can still use it when logging has failed.
        /// </summary>
        public static string FormErrorMessage(Exception HandledError)
        {
            // Builds CR LF from code points 13 and 10, so the breaks are the same whatever
            // Environment.NewLine is.
            string vbCrLf = Char.ConvertFromUtf32(13) + Char.ConvertFromUtf32(10);

            // DateTime.Now.ToString uses the current culture, so the timestamp format follows the
            // user's regional settings.
            string strError = "Error encountered on " + System.DateTime.Now.ToString() + ":" + vbCrLf;
            strError += "Exception Thrown ===========================" + vbCrLf;
            strError += HandledError.GetType().Name;
            strError += vbCrLf + vbCrLf;

            if (HandledError.Message != null)
            {
                strError += "Error Message ==========================" + vbCrLf;
                strError += HandledError.Message.ToString();
                strError += vbCrLf + vbCrLf;
            }

            // StackTrace is null for an exception that was created but never thrown, and then this
            // section is left out.
            if (HandledError.StackTrace != null)
            {
                strError += "Stack Trace ===========================" + vbCrLf;
                strError += HandledError.StackTrace.ToString();
                strError += vbCrLf + vbCrLf;   // extra linefeed.
            }

            if (HandledError.InnerException != null)
            {
                if (HandledError.InnerException.Message != null)
                {
                    strError += "Inner Exception Message ====================" + vbCrLf;
                    strError += HandledError.InnerException.Message.ToString();
                    strError += vbCrLf + vbCrLf;
                }
                // The inner exception's ToString output includes its type, message and stack
                // trace, so its message appears in both inner sections.
                strError += "Inner Exception ========================" + vbCrLf;
                strError += HandledError.InnerException.ToString();
                strError += vbCrLf + vbCrLf;   // extra linefeed.
            }

            // Each entry is written as the key, two tabs, then the value; Convert.ToString turns a
            // null value into an empty string.
            if (HandledError.Data != null && HandledError.Data.Count > 0)
            {
                strError += "Data ===================================" + vbCrLf;
                foreach (System.Collections.DictionaryEntry de in HandledError.Data)
                {
                    strError += de.Key.ToString();
                    strError += "\t\t";
                    strError += Convert.ToString(de.Value);
                    strError += vbCrLf;
                }
                strError += vbCrLf + vbCrLf;
            }

            // The trailing blank lines separate consecutive reports appended to the same log file.
            strError += vbCrLf + vbCrLf; // extra linefeed.

            return strError;
        }
    }
}
