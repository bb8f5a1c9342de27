/*
 * Runs the microphone and narration dialogs end to end. Each test builds a two-slide presentation,
 * creates the dialog by reflection after setting Globals as the launcher does, and shows it
 * modally. Once the dialog is up, the test sends its Flash control the ExternalInterface XML
 * requests the movie would send. A timer started with each dialog stands in for the user: it
 * records and closes message boxes and types fileToOpen into a file dialog. After the dialog
 * closes, the tests check the settings XML, the narration files and the reopened presentation's
 * timing tags and advance times.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using AxShockwaveFlashObjects;
using MsoTriState = Microsoft.Office.Core.MsoTriState;
using Microsoft.Office.Interop.PowerPoint;
using TelbeTra;
using TelbeTra.Base;
using Xunit;
using Application = System.Windows.Forms.Application;

namespace Coral.Tests
{
    /// <summary>
    /// Microphone and narration (AdjustMic, RecordNarration, ImportNarration, SyncTimings), each created as Program.Main
    /// creates it after setting Globals from its arguments, shown, and driven with the calls its movie makes. The sound
    /// card is stubs/native's libwinmm.so; lame.exe hands on to Debian's lame.
    /// </summary>
    public class NarrationTests : IDisposable
    {
        private readonly string coralFolder, dir, filesFolder, pptFile;
        private readonly List<string> messages = new List<string>();
        /// <summary>
        /// Consumed once: the watcher clears it after typing it into a file dialog, so each further
        /// file dialog needs a new value.
        /// </summary>
        private string fileToOpen;
        /// <summary>
        /// Replaced on every Start. Show, or the test itself when a form is never shown, stops it
        /// once the dialog is done.
        /// </summary>
        private Timer watcher;

        public NarrationTests()
        {
            TestEnvironment.Init();
            coralFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Coral");
            // A new user: the settings are the ones the add-in writes when PowerPoint loads it
            if (Directory.Exists(coralFolder))
                Directory.Delete(coralFolder, true);
            PowerPointHost.Host host = new PowerPointHost.Host();
            host.Load();
            host.Unload();

            dir = TestEnvironment.NewTempDir("narration");
            pptFile = Path.Combine(dir, "lesson.ppt");
            filesFolder = Path.Combine(dir, "lesson_coral_files");
            Directory.CreateDirectory(filesFolder);
            File.WriteAllText(Path.Combine(filesFolder, "publish.xml"), "<coral:PublishPresentation xmlns:coral='urn:publish-schema'/>");
            // Slides 256 and 257 each get a title, one extra shape with a single on-click Appear
            // effect, and notes. The final checks of two shapes and one main-sequence effect per
            // slide rely on this.
            string slides = "";
            foreach (int id in new[] { 256, 257 })
                slides += "<slide id='" + id + "' layout='ppLayoutTitleOnly'>" +
                    "<shape id='2' name='Title 1' type='msoPlaceholder' placeholder='ppPlaceholderTitle'><text><p>Slide " + id + "</p></text></shape>" +
                    "<shape id='3' name='Point' type='msoAutoShape'><text><p>Point</p></text></shape>" +
                    "<effect shape='3' type='msoAnimEffectAppear' trigger='msoAnimTriggerOnPageClick'/><notes><p>Notes of " + id + "</p></notes></slide>";
            File.WriteAllText(pptFile, "<presentation>" + slides + "</presentation>");
            // Opened through a new ApplicationClass; Dispose closes every open presentation after
            // each test.
            new ApplicationClass().Presentations.Open(pptFile);
        }

        [Fact]
        public void AdjustMicShowsANewUsersSettingsRecordsPlaysBackSavesNewOnesAndResetsCorruptOnes()
        {
            Form form = Start("AdjustMic", 256);
            Show(form, () =>
            {
                Call(form, "extShowXButton");
                // 50, CD, 44.1 kHz, 16 bits, Stereo
                Assert.Equal(new[] { "50", "13", "17", "19", "21" }.Select(v => "<string>" + v + "</string>"),
                    new[] { "extLoadVol", "extLoadPreset", "extLoadRate", "extLoadBits", "extLoadChann" }.Select(c => Call(form, c)));
                Call(form, "extChangeVolume", 80);
                Assert.Equal("<false/>", Call(form, "extTestRecording", 17, 19, 21)); // format kept, not defaulted
                Assert.Equal("<true/>", Call(form, "extStartRecording", 15, 18, 20));
                // The script runs on the UI thread inside BeginInvoke, so Pump has to process
                // messages while the recording runs.
                Pump(700);
                Call(form, "extStopRecordingStartPlayback");
                // Exactly one test-record*.wav exists during playback, and the check after the
                // dialog closes expects none.
                Assert.Single(Directory.GetFiles(Constants.TEMP_DIR, "test-record*.wav"));
                Pump(300);
                Call(form, "extStopPlayback");
                // extInputValidation takes its values as strings. What it receives here is what
                // extSaveData, answering 0, writes to coral-settings.xml, as the MicSetting checks
                // after the dialog confirm.
                Call(form, "extInputValidation", "15", "18", "20", "80", "14");
                Assert.Equal("<number>0</number>", Call(form, "extSaveData"));
                Call(form, "extDoClose");
            });

            Assert.Empty(Directory.GetFiles(Constants.TEMP_DIR, "test-record*.wav"));
            // A normal run of adjusting, saving and closing shows no message box.
            Assert.Empty(messages);
            Assert.Equal(new[] { "80", "Custom", "11.025 KHz", "8 bits", "Mono" },
                new[] { "Volume", "Preset", "SamplingRate", "SampleSize", "Channels" }.Select(MicSetting));

            string settings = Path.Combine(coralFolder, "coral-settings.xml");
            // Replacing the saved volume with a non-number makes the next AdjustMic constructor
            // reset the settings and show a message box. The watcher started in Start closes and
            // records that box. The form is never shown, so the watcher is stopped and the
            // settings file released here.
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("<Volume>80</Volume>", "<Volume>loud</Volume>"));
            form = Start("AdjustMic", 256);
            watcher.Stop();
            CloseSettingsFile(form);
            Assert.Contains("The microphone settings were corrupted and were reset.", messages);
            // The volume is back to the 50 a new user starts with.
            Assert.Equal("50", MicSetting("Volume"));
        }

        [Fact]
        public void RecordNarrationForTwoSlidesLeavesMp3sTimingsAndACleanSavedPresentation()
        {
            Form form = Start("RecordNarration", 256);
            Show(form, () =>
            {
                Call(form, "extShowXButton");
                // genGetMode answers 0 for RecordNarration, 1 for ImportNarration and 2 for
                // SyncTimings.
                Assert.Equal("<number>0</number>", Call(form, "genGetMode"));
                // Showing the notes opens a SlideNotesPage form next to the dialog.
                Call(form, "recShowSlideNotes", 256);
                Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is SlideNotesPage);
                Call(form, "recHideSlideNotes");

                // Too short a narration is refused
                Assert.Equal("<string>OK</string>", Call(form, "recBeginRecording", 257));
                // Ending right after beginning, with no Pump, records under a second. The end call
                // therefore answers false, and the watcher records the short-narration message.
                Assert.Equal("<false/>", Call(form, "recEndRecording", 257, 0));
                Assert.Contains("The narration is shorter than one second.", messages);

                // Slide 256: its one animation clicked; slide 257: its animation left to the default time
                Call(form, "recClearTimingTag", 256);
                Assert.Equal("<string>OK</string>", Call(form, "recBeginRecording", 256));
                Pump(500);
                // The tag is added after about 500 ms. The slide's TIMING tag is later expected
                // between |0.3 and |0.8, a range that allows for scheduling delay.
                Call(form, "recAddTimingTag", 256);
                Pump(800);
                Assert.Equal("<true/>", Call(form, "recEndRecording", 256, -1));
                Call(form, "recClearTimingTag", 257);
                Assert.Equal("<string>OK</string>", Call(form, "recBeginRecording", 257));
                // Slide 257 gets no timing tag and about 1.1 s of audio. Its TIMING is later
                // expected as "|1", with an advance time between 1.8 and 3.2 s.
                Pump(1100);
                Assert.Equal("<true/>", Call(form, "recEndRecording", 257, 0));
                // This call must close the dialog, since Show treats a form still visible after
                // the script as a failure.
                Call(form, "genDoQuit", true);
            });

            string narration = Path.Combine(filesFolder, "narration");
            // Narration files are named slide plus the id padded to five digits, for example 256
            // becomes slide00256.mp3.
            Assert.Equal(new[] { "slide00256.mp3", "slide00257.mp3" }, Directory.GetFiles(narration).Select(Path.GetFileName).OrderBy(n => n));
            // Reopen closes every open presentation first, so these checks read what was saved to
            // disk.
            Presentation pres = Reopen();
            Slide first = pres.Slides.FindBySlideID(256), second = pres.Slides.FindBySlideID(257);
            Assert.Matches(@"^\|0\.[3-8]$", first.Tags["TIMING"]);
            Assert.InRange(first.SlideShowTransition.AdvanceTime, 0.9f, 2.2f);
            Assert.Equal("|1", second.Tags["TIMING"]);
            Assert.InRange(second.SlideShowTransition.AdvanceTime, 1.8f, 3.2f);
            // Recording sets the presentation to advance on slide timings and every slide to
            // advance on time, while leaving each slide's shapes and animation unchanged.
            Assert.Equal(PpSlideShowAdvanceMode.ppSlideShowUseSlideTimings, pres.SlideShowSettings.AdvanceMode);
            foreach (Slide slide in pres.Slides)
            {
                Assert.Equal(MsoTriState.msoTrue, slide.SlideShowTransition.AdvanceOnTime);
                Assert.Equal(2, slide.Shapes.Count);
                Assert.Equal(1, slide.TimeLine.MainSequence.Count);
            }
        }

        [Fact]
        public void ImportNarrationConvertsAWavToMp3AndCopiesAnMp3()
        {
            fileToOpen = Path.Combine(dir, "spoken.wav");
            // A 1.5 s WAV is imported for slide 257 and must produce a non-empty mp3.
            WriteSilentWav(fileToOpen, 1500);
            Form form = Start("ImportNarration", 257);
            Show(form, () =>
            {
                Call(form, "extShowXButton");
                Assert.Equal("<number>1</number>", Call(form, "genGetMode"));
                // The file dialog opened by impImportFile is filled with fileToOpen by the
                // watcher.
                Assert.Equal("<true/>", Call(form, "impImportFile", 257));
                fileToOpen = Path.Combine(dir, "spoken.mp3");
                // The mp3 is encoded from the same WAV before the second import. Because an mp3 is
                // copied as it is, the two file sizes must match.
                System.Diagnostics.Process.Start("lame", "--quiet \"" + Path.Combine(dir, "spoken.wav") + "\" \"" + fileToOpen + "\"").WaitForExit();
                Assert.Equal("<true/>", Call(form, "impImportFile", 256));
                Call(form, "genDoQuit", true);
            });
            Assert.True(new FileInfo(Path.Combine(filesFolder, "narration", "slide00257.mp3")).Length > 0);
            Assert.Equal(new FileInfo(Path.Combine(dir, "spoken.mp3")).Length, new FileInfo(Path.Combine(filesFolder, "narration", "slide00256.mp3")).Length);
        }

        [Fact]
        public void SyncTimingsClicksTheSlidesTimingsAlongItsNarration()
        {
            // A 2 s WAV saved as slide00256.wav is the only narration, so synCheckNarrationFiles
            // answers true for 256 and false for 257.
            Directory.CreateDirectory(Path.Combine(filesFolder, "narration"));
            WriteSilentWav(Path.Combine(filesFolder, "narration", "slide00256.wav"), 2000);
            Form form = Start("SyncTimings", 256);
            Show(form, () =>
            {
                Call(form, "extShowXButton");
                Assert.Equal("<number>2</number>", Call(form, "genGetMode"));
                Assert.Equal("<false/>", Call(form, "synCheckNarrationFiles", 257));
                Assert.Equal("<true/>", Call(form, "synCheckNarrationFiles", 256));
                // The length comes back as mm:ss, so 2000 ms gives 00:02.
                Assert.Equal("<string>00:02</string>", Call(form, "synLoadAndGetLengthOfMedia", 256));
                Assert.Equal("<string>OK</string>", Call(form, "synBeginSynchronization", 256));
                Pump(700);
                Call(form, "synAddTimingTag", 256);
                Pump(500);
                Call(form, "synEndSynchronization", 256, -1);
                Call(form, "genDoQuit", true);
            });
            Slide slide = Reopen().Slides.FindBySlideID(256);
            // The tag was added after about 700 ms of pumping, so TIMING must fall between |0.5
            // and |1.0.
            Assert.Matches(@"^\|(0\.[5-9]|1\.0)$", slide.Tags["TIMING"]);
            Assert.InRange(slide.SlideShowTransition.AdvanceTime, 0.9f, 2.2f);
            // Slide 257 was never synchronised and keeps AdvanceOnTime off.
            Assert.Equal(MsoTriState.msoFalse, Reopen().Slides.FindBySlideID(257).SlideShowTransition.AdvanceOnTime);
        }

        public void Dispose()
        {
            // Closes every presentation open in the application; Reopen relies on this before
            // opening the file again.
            new ApplicationClass().Presentations.Cast<Presentation>().ToList().ForEach(p => p.Close());
        }

        /// <summary>As Program.Main: Globals from the arguments, then the class named by args[3].</summary>
        private Form Start(string className, int slideId)
        {
            Globals.PPTFILEPATH = dir;
            Globals.PPTFILENAME = "lesson.ppt";
            Globals.PPTJUPFILEFOLDER = filesFolder;
            Globals.SELECTEDSLIDEID = slideId;
            StartDialogWatcher();
            // Dialog classes are looked up by name in the assembly that holds AdjustMic, under the
            // TelbeTra namespace.
            Type type = typeof(AdjustMic).Assembly.GetType("TelbeTra." + className);
            return (Form)type.GetConstructor(new Type[] { }).Invoke(new object[] { });
        }

        private void Show(Form form, Action script)
        {
            Exception failure = null;
            // Posting the script with BeginInvoke after Shown runs it inside the modal loop on the
            // UI thread, which is why the tests call Pump to let time and messages pass.
            form.Shown += (s, e) => form.BeginInvoke(new Action(() =>
            {
                try { script(); }
                catch (Exception ex) { failure = ex; }
                // Hiding a form still open after the script ends ShowDialog, so the test reports a
                // failure instead of hanging.
                if (form.Visible)
                {
                    failure = failure ?? new Exception("the dialog did not close");
                    form.Hide();
                }
            }));
            form.ShowDialog();
            watcher.Stop();
            // The settings files stay held after the dialog, until the program exits
            CloseSettingsFile(form);
            if (failure != null)
                throw new Exception("dialog script failed", failure);
        }

        private static void CloseSettingsFile(Form form)
        {
            // CloseSettingsFile is searched among both public and non-public instance methods, so
            // either visibility is found.
            form.GetType().GetMethod("CloseSettingsFile", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(form, null);
        }

        /// <summary>What a movie's ExternalInterface.call does; returns the answer's XML.</summary>
        private static string Call(Form form, string name, params object[] args)
        {
            StringBuilder request = new StringBuilder("<invoke name=\"" + name + "\" returntype=\"xml\"><arguments>");
            // Arguments are encoded by type: bool as <true/> or <false/>, int as <number>, and
            // anything else cast to string and XML-escaped. Any other type, such as double, throws
            // InvalidCastException.
            foreach (object arg in args)
                request.Append(arg is bool ? "<" + arg.ToString().ToLower() + "/>"
                    : arg is int ? "<number>" + arg + "</number>" : "<string>" + SecurityElement.Escape((string)arg) + "</string>");
            // Prefers the private field axShockwaveFlash1 and falls back to the first top-level
            // Flash control when the dialog has no such field.
            AxShockwaveFlash flash = (AxShockwaveFlash)form.GetType().GetField("axShockwaveFlash1", BindingFlags.Instance | BindingFlags.NonPublic)
                ?.GetValue(form) ?? form.Controls.OfType<AxShockwaveFlash>().First();
            return flash.RaiseFlashCall(request.Append("</arguments></invoke>").ToString());
        }

        private static void Pump(int ms)
        {
            // Sleeps in 10 ms steps while processing window messages, so timers and the watcher
            // keep firing for the whole wait.
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>The user's part in modal dialogs: reads and closes message boxes, picks fileToOpen in a file dialog.</summary>
        private void StartDialogWatcher()
        {
            watcher = new Timer { Interval = 200 };
            watcher.Tick += (s, e) =>
            {
                // ToList copies the list because closing a form changes OpenForms. A form whose
                // private owner field holds a FileDialog counts as that dialog's window and is
                // filled only while fileToOpen is set.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f));
                        f.Close();
                    }
                    else if (f.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(f) is FileDialog dialog && fileToOpen != null)
                    {
                        FieldInfo name = typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.Instance | BindingFlags.NonPublic);
                        FieldInfo open = typeof(FileDialog).GetField("openSaveButton", BindingFlags.Instance | BindingFlags.NonPublic);
                        ((Control)name.GetValue(dialog)).Text = fileToOpen;
                        fileToOpen = null;
                        // The Open button is clicked through BeginInvoke, so the click happens
                        // after this tick returns rather than during the loop over OpenForms.
                        f.BeginInvoke(new Action(((Button)open.GetValue(dialog)).PerformClick));
                    }
                }
            };
            watcher.Start();
        }

        private Presentation Reopen()
        {
            Dispose();
            return new ApplicationClass().Presentations.Open(pptFile);
        }

        private string MicSetting(string name)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(coralFolder, "coral-settings.xml"));
            // Reads the current value from disk by element name under MicrophoneSettings; a
            // missing element fails with a NullReferenceException.
            return doc.SelectSingleNode("//MicrophoneSettings/" + name).InnerText;
        }

        /// <summary>A silent 16-bit mono 22.05 kHz PCM WAV.</summary>
        private static void WriteSilentWav(string path, int ms)
        {
            // 22050 samples per second × 2 bytes gives 44100 bytes per second, so 1500 ms yields
            // 66150 data bytes and 2000 ms yields 88200.
            int size = 22050 * 2 * ms / 1000;
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                // The RIFF size is 36 plus the data size: the 4-byte WAVE tag, the 24-byte fmt
                // chunk and the 8-byte data chunk header.
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + size); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                // fmt fields in order: chunk size 16, PCM format 1, one channel, 22050 Hz, byte
                // rate 44100, block align 2 and 16 bits per sample.
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(22050); w.Write(44100); w.Write((short)2); w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(size); w.Write(new byte[size]);
            }
        }
    }
}
