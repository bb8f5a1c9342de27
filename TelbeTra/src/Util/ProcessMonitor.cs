/*
 * Watches another process, found by its main window handle, and runs a caller's callback once that
 * process has exited, usually after killing a fixed list of named processes. MonitorHandle does
 * this on a background STA thread; MonitorBW does it on a BackgroundWorker that also refreshes the
 * publish-in-progress form's slide count on each poll. Both variants first scan every process for
 * a matching MainWindowHandle, then poll every 500 ms with GetProcessById, treating its exception
 * as the exit signal. MonitorPublishDone instead polls the shared Globals.PUBLISH_DONE flag, which
 * also ends the MonitorHandle loop early without running its callback.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using ppt2swf;
using TelbeTra.Base;

namespace TelbeTra.Util {
    class ProcessMonitor {
        public delegate void MonitorMethodCallBack();
        public static Thread MonitorHandle(IntPtr ptrWindowHandleToMonitor, MonitorMethodCallBack delMethodToCallWhenClosed) {
            // Same as the three-argument overload with bCloseOtherProcesses set to true.
            return MonitorHandle(ptrWindowHandleToMonitor, delMethodToCallWhenClosed, true);
        }
        public static Thread MonitorHandle(IntPtr ptrWindowHandleToMonitor, MonitorMethodCallBack delMethodToCallWhenClosed, bool bCloseOtherProcesses) {
            Thread t = new Thread(delegate() {
                    int iProcessId = -1;
                    bool bWindowHandleFound = false;
                    try {
                        try {
                            // A failure to enter debug mode is ignored, so the scan continues with
                            // whatever access the process already has.
                            Process.EnterDebugMode(); //System.Security.SecurityException
                        } catch (Exception exX) { }

                        Process[] processes = Process.GetProcesses();
                        foreach (Process pTemp in processes) {
                            Application.DoEvents();
                            try {
                                // Reading MainWindowHandle can throw for some processes, for
                                // example one that has already exited. The catch skips only that
                                // process.
                                if (pTemp.MainWindowHandle == ptrWindowHandleToMonitor) {
                                    iProcessId = pTemp.Id;
                                    break;
                                }
                            } catch (Exception exX) { }
                        }

                        // If no window matched, iProcessId stays -1, GetProcessById throws on the
                        // first poll, and the callback runs after about 500 ms.
                        do {
                            Application.DoEvents();
                            Thread.Sleep(500);
                            // Leaving here skips both CloseOurProcesses and the callback.
                            if (Globals.PUBLISH_DONE) {
                                break;
                            }
                            try {
                                Process pTest = Process.GetProcessById(iProcessId); //throws exception if not found.  Try/catch instead of Process.getProcessById(..) != null
                            } catch (ThreadInterruptedException exX0) {
                                break;
                            } catch (ThreadAbortException exX0) {
                                break;
                            } catch (ThreadStateException exX0) {
                                break;
                            } catch (Exception exX) {
                                if (bCloseOtherProcesses) {
                                    CloseOurProcesses();
                                }
                                delMethodToCallWhenClosed();
                                bWindowHandleFound = true;
                            }
                        } while (!bWindowHandleFound);
                    } catch (ThreadInterruptedException exX1) {
                    } catch (ThreadStateException exX1) {
                    } catch (ThreadAbortException exX1) {
                    } finally {
                        Process.LeaveDebugMode(); //System.Security.SecurityException
                    }
                });
            // A background thread does not keep the application alive at exit.
            t.IsBackground = true;
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            return t;
        }

        private static void CloseOurProcesses() {
            Process[] processes = Process.GetProcesses();
            foreach (Process p in processes) {
                // Matches ProcessName, which has no ".exe" suffix, exactly against the names in
                // Constants.PROC_MON_PROCESSES_TO_STOP. Kill failures are ignored.
                if (Array.IndexOf(Constants.PROC_MON_PROCESSES_TO_STOP, p.ProcessName) != -1) {
                    try {
                        p.Kill();
                    } catch (Exception exX) { }
                }
            }
        }

        /// <summary>
        /// Not marked as background, so this thread keeps running until the flag is set, even while
        /// the application is shutting down.
        /// </summary>
        public static Thread MonitorPublishDone(MonitorMethodCallBack delMethodToCallWhenClosed) {
            Thread t = new Thread(delegate() {
                    try {
                        do {
                            Application.DoEvents();
                            Thread.Sleep(500);
                        }
                        while (!Globals.PUBLISH_DONE);
                        delMethodToCallWhenClosed();
                    }
                    catch (ThreadAbortException exX) {
                        // Without ResetAbort, the abort would be raised again at the end of this
                        // catch block.
                        Thread.ResetAbort();
                    } catch (Exception exX) {
                        //swallow any any software exceptions, although nothing should be there to throw them (but compiler doesnt know that)
                    }
                });
            t.Start();
            return t;
        }

        /// <summary>
        /// Carries the window handle and callback to the static bw_DoWork, which reads them back
        /// from its sender.
        /// </summary>
        public class BWTest : BackgroundWorker {
            public delegate void MonitorMethodCallBack();
            public IntPtr ptrWindowHandleToMonitor;
            public MonitorMethodCallBack delMethodToCallWhenClosed;
        }

        public static BWTest MonitorBW(IntPtr ptrWindowHandleToMonitor, BWTest.MonitorMethodCallBack delMethodToCallWhenClosed) {
            BWTest bw = new BWTest();
            bw.WorkerSupportsCancellation = true;
            bw.ptrWindowHandleToMonitor = ptrWindowHandleToMonitor;
            bw.delMethodToCallWhenClosed = delMethodToCallWhenClosed;

            // The handler is static, so every piece of state it needs travels on the worker
            // instance itself.
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);

            bw.RunWorkerAsync();
            return bw;
        }

        private static void bw_DoWork(object sender, DoWorkEventArgs e) {
            BWTest bw = sender as BWTest;
            int iProcessId = 0;
            bool bWindowHandleFound = false;
            try {
                try {
                    Process.EnterDebugMode(); //System.Security.SecurityException
                } catch (Exception exX) { }
                Process[] processes = Process.GetProcesses();
                foreach (Process pTemp in processes) {
                    Application.DoEvents();
                    try {
                        if (pTemp.MainWindowHandle == bw.ptrWindowHandleToMonitor) {
                            iProcessId = pTemp.Id;
                            break;
                        }
                    } catch (Exception exX) { }
                }

                do {
                    Application.DoEvents();
                    Thread.Sleep(500);
                    // Cancelling kills the listed processes but does not run the callback.
                    if (bw.CancellationPending) {
                        CloseOurProcesses();
                        break;
                    }
                    try {
                        Process pTest = Process.GetProcessById(iProcessId);
                        // Releases the handle that each poll opens, so 500 ms polling does not
                        // leave handles open.
                        pTest.Dispose();
                        try { //update slide display
                            // Shows "current of total" only once TotalSlides is known (not 0) and
                            // slides are still being converted. After AllSlidesDone it switches to
                            // the compiling display.
                            if (!PptConverter.AllSlidesDone && PptConverter.TotalSlides != 0) {
                                frmPublishInProgress.GetSingleton().updateSlideCount(PptConverter.CurrSlide, PptConverter.TotalSlides);
                            } else if (PptConverter.AllSlidesDone) {
                                frmPublishInProgress.GetSingleton().updateSlideDisplayCompilingAll();
                            }
                        } catch (Exception exX) { } //swallow any errors from slides count thread
                    } catch (Exception exX) {
                        // Unlike MonitorHandle, this path always kills the listed processes and
                        // has no flag to turn that off.
                        CloseOurProcesses();
                        bw.delMethodToCallWhenClosed();
                        bWindowHandleFound = true;
                    }
                } while (!bWindowHandleFound);
            } finally {
                Process.LeaveDebugMode(); //System.Security.SecurityException
            }
        }
    }
}
