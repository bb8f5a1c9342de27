/*
 * Tests the base layer of the CoralPE program through its public entry points. A dialog is built
 * by reflection from launcher-style arguments and queried through its Flash control. The
 * ExternalInterface proxy encodes and decodes XML calls in both directions. The language loader
 * reads labels for the language stored in the registry, and the licence checker reports its
 * messages with and without a licence file. Tests that change shared state, such as the registry
 * language value or the per-user licence file, restore it in finally blocks so later tests see the
 * usual setup.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AxShockwaveFlashObjects;
using Flash.External;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Win32;
using TelbeTra;
using TelbeTra.Base;
using TelbeTra.Util;
using Xunit;

namespace Coral.Tests
{
    /// <summary>CoralPE's base: a dialog behind the licence check, the Flash proxy, the language files.</summary>
    public class CoralBaseTests
    {
        public CoralBaseTests()
        {
            // Runs before every test here, because xUnit builds a fresh instance of the class for
            // each test.
            TestEnvironment.Init();
        }

        [Fact]
        public void ManageAttachmentsAnswersTheVisibleSlidesCountAndNames()
        {
            string dir = TestEnvironment.NewTempDir("base");
            // The files folder sits next to the presentation and is named after it plus
            // Constants.JUPFILES_DIR_POSTFIX. It is passed to the dialog as args[2], and its
            // publish.xml starts with an empty Slides element.
            string filesFolder = Path.Combine(dir, "demo" + Constants.JUPFILES_DIR_POSTFIX);
            Directory.CreateDirectory(filesFolder);
            File.WriteAllText(Path.Combine(filesFolder, "publish.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><coral:PublishPresentation xmlns:coral=\"urn:publish-schema\"><Slides/></coral:PublishPresentation>");

            Presentation pres = new ApplicationClass().Presentations.Add(MsoTriState.msoFalse);
            string[] titles = { "Intro", "Hidden one", "Summary" };
            for (int i = 0; i < titles.Length; i++)
                pres.Slides.Add(i + 1, PpSlideLayout.ppLayoutTitleOnly).Shapes.Title.TextFrame.TextRange.Text = titles[i];
            // Hiding slide 2 is what the name checks below depend on. Index 1 answers "1. Intro"
            // and index 2 answers "2. Summary", so "Hidden one" gets no entry and the numbering
            // runs over visible slides only.
            pres.Slides[2].SlideShowTransition.Hidden = MsoTriState.msoTrue;
            pres.SaveAs(Path.Combine(dir, "demo.ppt"));

            // As Program.Main does after the licence check, with the arguments the add-in passes.
            string[] args = { dir, "demo.ppt", filesFolder, "ManageAttachments", "0", "0" };
            // Mirrors the launcher's argument layout: args[0] is the folder, args[1] the file
            // name, args[2] the files folder and args[5] the selected slide id.
            Globals.PPTFILEPATH = args[0];
            Globals.PPTFILENAME = args[1];
            Globals.PPTJUPFILEFOLDER = args[2];
            Globals.SELECTEDSLIDEID = int.Parse(args[5]);
            // Resolves the class by the assembly-qualified name "TelbeTra.<args[3]>, CoralPE" and
            // invokes its parameterless constructor. The form is disposed but never shown, so the
            // Flash calls reach its handlers directly.
            using (Form form = (Form)Type.GetType("TelbeTra." + args[3] + ", CoralPE").GetConstructor(new Type[0]).Invoke(new object[0]))
            {
                // Single() also requires the form to hold exactly one Flash control at the top
                // level.
                AxShockwaveFlash flash = form.Controls.OfType<AxShockwaveFlash>().Single();
                // RaiseFlashCall takes the XML request a movie's ExternalInterface.call would send
                // and returns the handler's XML answer. extGetSlideNames takes the list index as a
                // number argument.
                Assert.Equal("<number>3</number>", flash.RaiseFlashCall("<invoke name=\"extGetNumOfSlides\" returntype=\"xml\"><arguments></arguments></invoke>"));
                Assert.Equal("<string>Whole Presentation</string>", flash.RaiseFlashCall("<invoke name=\"extGetSlideNames\" returntype=\"xml\"><arguments><number>0</number></arguments></invoke>"));
                Assert.Equal("<string>1. Intro</string>", flash.RaiseFlashCall("<invoke name=\"extGetSlideNames\" returntype=\"xml\"><arguments><number>1</number></arguments></invoke>"));
                Assert.Equal("<string>2. Summary</string>", flash.RaiseFlashCall("<invoke name=\"extGetSlideNames\" returntype=\"xml\"><arguments><number>2</number></arguments></invoke>"));
            }
            // Closed after the form is gone so the presentation does not stay open for later
            // tests.
            pres.Close();
        }

        [Fact]
        public void ProxyDecodesRequestsAndEncodesAnswersBothWays()
        {
            // The proxy wraps a bare Flash control with no form. The handler records the decoded
            // call and answers with a Hashtable, which the proxy must serialize back into XML.
            AxShockwaveFlash flash = new AxShockwaveFlash();
            ExternalInterfaceProxy proxy = new ExternalInterfaceProxy(flash);
            ExternalInterfaceCall received = null;
            Hashtable answer = new Hashtable();
            answer["list"] = new ArrayList { 1.5, "a<b", null, false };
            proxy.ExternalInterfaceCall += (sender, e) => { received = e.FunctionCall; return answer; };

            // The request covers each value kind: an escaped string, a negative number, true,
            // false, null, and an array holding a string and an object whose property is itself an
            // array.
            string result = flash.RaiseFlashCall("<invoke name=\"fn\" returntype=\"xml\"><arguments><string>x &amp; y</string><number>-2.5</number>"
                + "<true/><false/><null/><array><property id=\"0\"><string>s</string></property><property id=\"1\"><object>"
                + "<property id=\"k\"><array><property id=\"0\"><number>7</number></property></array></property></object></property></array></arguments></invoke>");

            Assert.Equal("fn", received.FunctionName);
            object[] a = received.Arguments;
            // Numbers decode to double (-2.5 here, 7.0 below), entities are unescaped (&amp;
            // becomes &), and <null/> yields a null element.
            Assert.Equal(new object[] { "x & y", -2.5, true, false, null }, a.Take(5).ToArray());
            // Arrays come back as ArrayList, and objects as Hashtable keyed by property id.
            ArrayList array = (ArrayList)a[5];
            Assert.Equal("s", array[0]);
            Assert.Equal(7.0, ((ArrayList)((Hashtable)array[1])["k"])[0]);
            // The answer shows the reverse mapping. The Hashtable becomes <object>, the ArrayList
            // an <array> with ids 0 to 3, null becomes <null/>, and "<" inside a string is written
            // as &lt;.
            Assert.Equal("<object><property id=\"list\"><array><property id=\"0\"><number>1.5</number></property><property id=\"1\"><string>a&lt;b</string></property>"
                + "<property id=\"2\"><null/></property><property id=\"3\"><false/></property></array></property></object>", result);

            string request = null;
            // CallFunctionHandler receives the request the proxy sends into the movie. It answers
            // with an object here, so Call returns a Hashtable.
            flash.CallFunctionHandler = r => { request = r; return "<object><property id=\"ok\"><true/></property></object>"; };
            // An int argument is written as <number>3</number>, and a string[] as an array of
            // string properties.
            Hashtable back = (Hashtable)proxy.Call("extLoad", "p", 3, new string[] { "q" });
            Assert.Equal("<invoke name=\"extLoad\" returntype=\"xml\"><arguments><string>p</string><number>3</number>"
                + "<array><property id=\"0\"><string>q</string></property></array></arguments></invoke>", request);
            Assert.Equal(true, back["ok"]);
            // An empty answer from the movie makes Call return null rather than fail while
            // parsing.
            flash.CallFunctionHandler = r => "";
            Assert.Null(proxy.Call("extNothing"));
        }

        [Fact]
        public void LanguageLoaderReadsTheCurrentLanguageFile()
        {
            // With the default language file in place, the loader reports success and the code en.
            LangResourceLoader loader = new LangResourceLoader();
            Assert.True(loader.GetStatusOfLanguageLoader());
            Assert.Equal("en", loader.GetLanguageCode());
            Assert.Equal("Yes", loader.GetLabelValue("general", "Yes"));
            Assert.Equal("Slide {0}", loader.GetMessageValue("ManageAttachmentsDefaultSlideName"));
            // An unknown message key is returned unchanged as its own value.
            Assert.Equal("NoSuchKey", loader.GetMessageValue("NoSuchKey"));
            Assert.Equal("Done", loader.GetLabelValue("ManageAttachments", "btnDone"));
            Assert.Equal("Publish Wizard", loader.Get2007LabelHashtable()["btnPublishWizard"]);

            // Pointing Current Language at a code with no language file makes the loader report
            // false. A label lookup then throws FileNotFoundException instead of returning the
            // key.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Example Vendor\Coral\Coral"))
            {
                key.SetValue("Current Language", "xx");
                try
                {
                    LangResourceLoader missing = new LangResourceLoader();
                    Assert.False(missing.GetStatusOfLanguageLoader());
                    Assert.Throws<FileNotFoundException>(() => missing.GetLabelValue("general", "Yes"));
                }
                finally
                {
                    // Restored in finally so loaders created by other tests keep finding the en
                    // file.
                    key.SetValue("Current Language", "en");
                }
            }
        }

        [Fact]
        public void LicenceCheckRefusesWithoutAValidLicence()
        {
            // With no licence file in the per-user Coral folder under ApplicationData,
            // checkLicense reports not registered and the remaining trial days are 0.
            string coral = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Coral");
            Directory.CreateDirectory(coral);
            Assert.Equal("Coral is not registered.", LicenseChecker.checkLicense());
            Assert.Equal(0, LicenseChecker.getRemainingFreeTrialDays());

            // Any unparsable content in coralpe.lic switches the message to the invalid-licence
            // one. Deleting the file afterwards brings back the not-registered state for other
            // tests.
            File.WriteAllText(Path.Combine(coral, "coralpe.lic"), "not a licence");
            try
            {
                Assert.Equal("The licence file is not valid.", LicenseChecker.checkLicense());
            }
            finally
            {
                File.Delete(Path.Combine(coral, "coralpe.lic"));
            }
        }
    }
}
