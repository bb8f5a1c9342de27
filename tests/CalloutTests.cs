/*
 * These tests write Callouts into publish.xml through DialogDriver and start CoralPE's
 * InsertCallout, EditCallout or ManageCallouts dialog on a slide id. They script the dialog with
 * Call as the movie would, then read the result back from publish.xml. The ManageCallouts test
 * also drives a nested EditCallout dialog, registering its script with WhenShown before the call
 * that opens it.
 */
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Xunit;
using static Coral.Tests.DialogDriver;

namespace Coral.Tests
{
    /// <summary>Callouts: InsertCallout / EditCallout on one slide, ManageCallouts on the whole presentation.</summary>
    public class CalloutTests
    {
        /// <summary>
        /// A callout on slide 257 whose Pause and ResumeAfter hold the text "null"; the Manage test
        /// derives a slide 256 copy with "First text" by string replacement.
        /// </summary>
        private const string Callout257 = "<Callout slideId='257'><CalloutType>DarkCallout</CalloutType><Color>#00ff00</Color>" +
            "<Content><![CDATA[<P>Old text</P>]]></Content><ExpandOn>mouseover</ExpandOn><Pause>null</Pause><ResumeAfter>null</ResumeAfter></Callout>";

        private static XmlNode Callout(DialogDriver d, string slideId)
        {
            // Null when the slide has no callout.
            return d.ReadPublishXml().SelectSingleNode("//Callouts/Callout[@slideId='" + slideId + "']");
        }

        [Fact]
        public void InsertOnSlide2WritesTheCalloutAndSavesThePresentation()
        {
            DialogDriver d = new DialogDriver("<Callouts/>");
            Run(d.Start("InsertCallout", 257), f =>
            {
                Call(f, "extShowXButton");
                // Mode 0 on a slide without a callout. The next test gets 1 on a slide that has
                // one, and the editor opened from ManageCallouts gets 2. Numbers come back as
                // doubles, hence 720.0 and 257.0.
                Assert.Equal(0.0, Call(f, "GetMode"));
                Assert.Equal("Insert Callout", Call(f, "GetLabelValue", "lblTopRightTitleInsert"));
                Assert.True(File.Exists((string)Call(f, "GetImagePath")));
                Assert.Equal(720.0, Call(f, "GetSlideWidth"));
                Assert.Equal(257.0, Call(f, "GetSlideID"));
                string html = (string)Call(f, "AddColorToHTML", "<P>See <A HREF=\"http://example.org\">this</A></P>");
                // Only the anchor is wrapped, in a FONT of #0000ff and a U; the text around it is
                // unchanged.
                Assert.Equal("<P>See <FONT COLOR=\"#0000ff\"><U><A HREF=\"http://example.org\">this</A></U></FONT></P>", html);
                // The arguments are type, colour, HTML content, expand-on event, pause and
                // resume-after, checked in that order below.
                Call(f, "DoneClicked", "LightCallout", "#ff0000", html, "click", "3", "5");
            });

            XmlNode callout = Callout(d, "257");
            Assert.Equal("LightCallout", callout.SelectSingleNode("CalloutType").InnerText);
            Assert.Equal("#ff0000", callout.SelectSingleNode("Color").InnerText);
            // The content is stored as a CDATA section, as in Callout257.
            Assert.Equal(XmlNodeType.CDATA, callout.SelectSingleNode("Content").FirstChild.NodeType);
            Assert.Contains("http://example.org", callout.SelectSingleNode("Content").InnerText);
            Assert.Equal("click", callout.SelectSingleNode("ExpandOn").InnerText);
            Assert.Equal("3", callout.SelectSingleNode("Pause").InnerText);
            Assert.Equal("5", callout.SelectSingleNode("ResumeAfter").InnerText);
            // The presentation file on disk now contains "slideWidth", which shows that Done also
            // saved it.
            Assert.Contains("slideWidth", File.ReadAllText(d.PresentationFile));
        }

        [Fact]
        public void InsertOnASlideWithACalloutEditsItAndEditCanRemoveIt()
        {
            DialogDriver d = new DialogDriver("<Callouts>" + Callout257 + "</Callouts>");
            Run(d.Start("InsertCallout", 257), f =>
            {
                Call(f, "extShowXButton");
                Assert.Equal(1.0, Call(f, "GetMode"));
                // Opening on a slide with a callout loads its stored content, type and expand-on
                // event.
                Assert.Equal("<P>Old text</P>", Call(f, "GetHtmlText"));
                Assert.Equal("DarkCallout", Call(f, "GetCalloutType"));
                Assert.Equal("mouseover", Call(f, "GetExpandOn"));
                Call(f, "DoneClicked", "DarkCallout", "#00ff00", "<P>New text</P>", "mouseover", "null", "null");
            });
            Assert.Equal("<P>New text</P>", Callout(d, "257").SelectSingleNode("Content").InnerText);
            // Done replaced the callout rather than adding a second one.
            Assert.Single(d.ReadPublishXml().SelectNodes("//Callout"));

            Run(d.Start("EditCallout", 257), f =>
            {
                Call(f, "extShowXButton");
                Call(f, "RemoveCallout");
            });
            Assert.Null(Callout(d, "257"));
        }

        [Fact]
        public void ManageMovesEditsAndDeletesCalloutsButRejectsTwoOnOneSlide()
        {
            DialogDriver d = new DialogDriver("<Callouts>" + Callout257 + Callout257.Replace("257", "256").Replace("Old", "First") + "</Callouts>");
            Run(d.Start("ManageCallouts", 256), f =>
            {
                Call(f, "extShowXButton");
                // The driver's presentation has four slides.
                Assert.Equal(4.0, Call(f, "extGetNumOfSlides"));
                Assert.Equal(2.0, Call(f, "extGetNumOfCallouts"));
                // In slide order: the callout of slide 256 (id 100) first, then 257 (id 101).
                Assert.Equal("256", Call(f, "extGetCallout", 0, 0));
                // extGetCallout takes a row and a column: column 0 is the slide id, 2 the text
                // without tags, and 3 the callout's uid, which the editing and validation below
                // use.
                Assert.Equal("Old text", Call(f, "extGetCallout", 1, 2));
                string uid = (string)Call(f, "extGetCallout", 1, 3);

                WhenShown(typeof(TelbeTra.EditCallout), e =>
                {
                    Call(e, "extShowXButton");
                    Assert.Equal(2.0, Call(e, "GetMode"));
                    Assert.Equal("<P>Old text</P>", Call(e, "GetHtmlText"));
                    Call(e, "DoneClicked", "DarkCallout", "#00ff00", "<P>Edited</P>", "click", "null", "null");
                });
                // Opens the editor for the second callout; its edited text comes back without
                // tags.
                Call(f, "extOpenEditCallout", uid, "1");
                Assert.Equal("Edited", Call(f, "extGetEditorData-Contents"));

                // Moving the second callout onto slide 256 while the first stays there is refused.
                Call(f, "extResetValidation");
                // Each row is the target slide id, a deleted flag, the slide name and the callout
                // uid.
                Call(f, "extInputValidation", "256", "false", "Slide 1", "100");
                Call(f, "extInputValidation", "256", "false", "Slide 2", uid);
                // With both callouts aimed at slide 256 the validation gives error 1, whose
                // message names "Slide 2".
                Assert.Equal(1.0, Call(f, "extStartValidation"));
                Assert.Equal("Slide 2 has more than one callout.", Call(f, "extGetErrorMsg", 1));

                // Deleting the first and moving the second to slide 258 goes through.
                Call(f, "extResetValidation");
                Call(f, "extInputValidation", "256", "true", "Slide 1", "100");
                Call(f, "extInputValidation", "258", "false", "Slide 3", uid);
                // Dirty validation gives 5 before the validation passes with 0 and the data is
                // saved.
                Assert.Equal(5.0, Call(f, "extStartDirtyValidation"));
                Assert.Equal(0.0, Call(f, "extStartValidation"));
                Assert.Equal(0.0, Call(f, "extSaveData"));
                Call(f, "extDoClose");
            });

            // Only the moved callout remains, on slide 258, with the edited content and expand-on
            // event.
            Assert.Single(d.ReadPublishXml().SelectNodes("//Callout"));
            XmlNode moved = Callout(d, "258");
            Assert.Equal("<P>Edited</P>", moved.SelectSingleNode("Content").InnerText);
            Assert.Equal("click", moved.SelectSingleNode("ExpandOn").InnerText);
        }
    }
}
