/*
 * Drives the trial registration form and the licence request against a licence server started from
 * a local Python script. Form fields are set and the Next handler is invoked through reflection on
 * private members. Meanwhile MessageBoxes.Answer closes and records each message box that appears.
 * LicenseServer starts the script, waits until its port accepts connections and collects
 * everything it prints, so a test can wait for a given text to appear. Per-user files under the
 * ApplicationData Coral folder are checked or removed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BelmevelLicense;
using TelbeTra.Base;
using Xunit;

namespace Coral.Tests
{
    /// <summary>RegisterCoralPE: the trial registration form and the licence request, against the licence-server stand-in.</summary>
    [Collection("CoralPE dialogs")]
    public class LicenseTests
    {
        private readonly string coralFolder;

        public LicenseTests()
        {
            TestEnvironment.Init();
            coralFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Coral");
        }

        [Fact]
        public void FormRejectsEmptyNameAndEmailAndMalformedEmail()
        {
            // Each expected entry is "caption: text". The empty case shows both required-field
            // messages in one box, joined by a newline, and a name of a single space counts as
            // empty.
            string title = Label("titleError");
            Assert.Equal(new[] { title + ": " + Label("msgNameRequired") + "\n" + Label("msgEmailRequired") }, Next(NewForm(" ", "")));
            // An address with no dot after the @ part gets only the invalid-email message.
            Assert.Equal(new[] { title + ": " + Label("msgEmailInvalid") }, Next(NewForm("Ann Example", "ann@example")));
            // A rejected form leaves no userinfo file behind.
            Assert.False(File.Exists(Path.Combine(coralFolder, "userinfo")));
        }

        [Fact]
        public void RegistrationIsPostedAndRefused()
        {
            using (LicenseServer server = new LicenseServer())
            {
                FormGetUserInfo form = NewForm("Ann Example", "ann@example.com");
                // An accepted submission shows no message box. The server must have received the
                // word trial, the name, a country the test never set and the email, each followed
                // by a newline.
                Assert.Empty(Next(form));
                Assert.Contains("trial\nAnn Example\nAfghanistan\nann@example.com\n", server.Received("ann@example.com"));
                // The reply is not "5": the form ends with OK and removes the user info it sent.
                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.False(File.Exists(Path.Combine(coralFolder, "userinfo")));
            }
        }

        [Fact]
        public void LicenceRequestIsRefused()
        {
            // HASHKEY_FILE uses backslashes; replacing them with slashes makes the joined path
            // resolve with forward-slash separators.
            string hashKeyFile = coralFolder + Constants.HASHKEY_FILE.Replace('\\', '/');
            using (LicenseServer server = new LicenseServer())
            {
                Directory.CreateDirectory(coralFolder);
                File.WriteAllText(hashKeyFile, "registration-hash");
                try
                {
                    // A refused request yields -1. The server receives the payment id and the
                    // stored hash on separate lines.
                    Assert.Equal(-1, new LicenseSender("PAY-1234").sendLicenseRequest());
                    Assert.Contains("PAY-1234\nregistration-hash", server.Received("registration-hash"));
                }
                finally
                {
                    File.Delete(hashKeyFile);
                }
                // A refused request writes no licence file.
                Assert.False(File.Exists(coralFolder + Constants.LICENSE_FILE.Replace('\\', '/')));
            }
        }

        private static string Label(string key)
        {
            return Globals.LANGUAGELOADER.GetLabelValue("registerbelmevel", key);
        }

        private static FormGetUserInfo NewForm(string name, string email)
        {
            FormGetUserInfo form = new FormGetUserInfo();
            Control("txtUser", form).Text = name;
            Control("txtEmail", form).Text = email;
            return form;
        }

        private static Control Control(string name, Form form)
        {
            // Reads a private field by name. A misspelt name makes GetField return null and fails
            // here with a NullReferenceException.
            return (Control)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>Presses Next and returns the message boxes it showed.</summary>
        private static List<string> Next(FormGetUserInfo form)
        {
            // btnNext_Click is private, so it is found by reflection and invoked with a null
            // sender. An exception it throws arrives wrapped in TargetInvocationException.
            return MessageBoxes.Answer(() => typeof(FormGetUserInfo).GetMethod("btnNext_Click", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(form, new object[] { null, EventArgs.Empty }));
        }

        /// <summary>Runs the stand-in (stubs/LicenseServer) where Constants.LICENSE_URL points, and keeps what it prints.</summary>
        private sealed class LicenseServer : IDisposable
        {
            private readonly Process process;
            private readonly StringBuilder output = new StringBuilder();

            public LicenseServer()
            {
                ProcessStartInfo start = new ProcessStartInfo("python3", Path.Combine(TestEnvironment.RepoRoot, "stubs", "LicenseServer", "license_server.py"));
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                process = Process.Start(start);
                // Output lines arrive on another thread, so appends here and reads in ToString
                // share a lock on the builder.
                process.OutputDataReceived += (sender, e) => { lock (output) output.Append(e.Data).Append('\n'); };
                process.BeginOutputReadLine();
                Uri url = new Uri(Constants.LICENSE_URL);
                // Polls the host and port of Constants.LICENSE_URL every 100 ms. After 51 failed
                // tries (about five seconds), the last SocketException is rethrown.
                for (int i = 0; ; i++)
                {
                    try { new TcpClient(url.Host, url.Port).Close(); return; }
                    catch (SocketException) { if (i == 50) throw; Thread.Sleep(100); }
                }
            }

            public string Received(string text)
            {
                // Waits up to 50 × 100 ms for the text, then returns the whole output either way,
                // so a failing assertion shows what did arrive.
                for (int i = 0; i < 50 && !ToString().Contains(text); i++)
                    Thread.Sleep(100);
                return ToString();
            }

            public override string ToString()
            {
                lock (output) return output.ToString();
            }

            public void Dispose()
            {
                // Waiting after Kill ensures the process has ended before the next test starts its
                // own server on the same port.
                process.Kill();
                process.WaitForExit();
            }
        }
    }

    /// <summary>Answers the message boxes a call shows (closing them), and tells what they said.</summary>
    internal static class MessageBoxes
    {
        /// <summary>
        /// A WinForms timer ticks on the calling thread's message loop, so it fires only while
        /// action pumps messages, as a modal message box does. Every 100 ms it records the caption
        /// and text of each open MessageBoxForm and closes it.
        /// </summary>
        public static List<string> Answer(Action action)
        {
            List<string> shown = new List<string>();
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                timer.Interval = 100;
                timer.Tick += delegate
                {
                    // ToList copies the form list first, because closing a form changes
                    // Application.OpenForms during the loop.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        shown.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                        box.Close();
                    }
                };
                timer.Start();
                action();
            }
            return shown;
        }
    }
}
