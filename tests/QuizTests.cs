/*
 * Drives the quiz dialogs through DialogDriver and then reads the publish XML back to check what
 * each dialog saved. Each test seeds a driver with a starting XML fragment and starts a dialog for
 * a slide id. Inside the Run callback it calls the dialog's methods by name, and afterwards it
 * asserts on the saved Quiz node. Quiz builds seed entries, QuizNode finds the entry for one slide
 * id, and Texts collects repeated child values. Slide ids are passed to Start as numbers but are
 * stored and matched as strings.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;
using static Coral.Tests.DialogDriver;

namespace Coral.Tests
{
    /// <summary>Quizzes: InsertQuiz / EditQuiz on one slide, ManageQuiz on the whole presentation.</summary>
    public class QuizTests
    {
        /// <summary>
        /// Builds a seed entry of QuizType 2 with choices A and B and answer B. The question sits
        /// as &lt;P&gt;question&lt;/P&gt; inside CDATA, so Question's InnerText reads back as, for
        /// example, "&lt;P&gt;Old&lt;/P&gt;". Values are concatenated as they are, so callers pass
        /// plain text with no quotes or "]]&gt;".
        /// </summary>
        private static string Quiz(string slideId, string question) =>
            "<Quiz slideId='" + slideId + "'><QuizType>2</QuizType><Question><![CDATA[<P>" + question + "</P>]]></Question><Image></Image>" +
            "<RandomAnswers>false</RandomAnswers><Answers><Answer>B</Answer></Answers><Choices><Choice>A</Choice><Choice>B</Choice></Choices>" +
            "<Explanation>Because</Explanation></Quiz>";

        /// <summary>
        /// Re-reads the XML on every call, so it sees what the last dialog saved. It returns null
        /// when no Quiz has that slideId, and the removal assertions rely on that.
        /// </summary>
        private static XmlNode QuizNode(DialogDriver d, string slideId) =>
            d.ReadPublishXml().SelectSingleNode("//Quizzes/Quiz[@slideId='" + slideId + "']");

        /// <summary>
        /// The path is relative to the quiz node. Results keep document order, so comparing arrays
        /// also checks order.
        /// </summary>
        private static string[] Texts(XmlNode quiz, string path) =>
            quiz.SelectNodes(path).Cast<XmlNode>().Select(n => n.InnerText).ToArray();

        [Fact]
        public void InsertWritesFillInTheBlanksAndMultipleChoiceQuizzes()
        {
            // No <Quizzes> yet: the first insert makes it.
            DialogDriver d = new DialogDriver("<Callouts/>");
            // With no stored quiz for the slide, GetMode is expected to be 1.0. A slide that
            // already has a quiz gives 2.0, and an editor opened from the manager gives 3.0.
            Run(d.Start("InsertQuiz", 257), f =>
            {
                Call(f, "extShowXButton");
                Assert.Equal(1.0, Call(f, "GetMode"));
                Assert.True(File.Exists((string)Call(f, "GetBackdropImagePath")));
                // Arguments in order: question HTML, type, image path, answers, choices, random
                // flag, explanation. With type "1" and no choices, the saved node has no Choices
                // element at all.
                Call(f, "DoneClicked", "<P>The capital of France is ___.</P>", "1", "", new[] { "Paris" }, new string[0], "false", "It is Paris.");
            });
            XmlNode quiz = QuizNode(d, "257");
            Assert.Equal("1", quiz.SelectSingleNode("QuizType").InnerText);
            Assert.Equal(XmlNodeType.CDATA, quiz.SelectSingleNode("Question").FirstChild.NodeType);
            Assert.Equal(new[] { "Paris" }, Texts(quiz, "Answers/Answer"));
            Assert.Null(quiz.SelectSingleNode("Choices"));
            Assert.Equal("It is Paris.", quiz.SelectSingleNode("Explanation").InnerText);

            string image = Path.Combine(d.Folder, "map.png");
            File.WriteAllBytes(image, new byte[] { 137, 80, 78, 71 });
            Run(d.Start("InsertQuiz", 258), f =>
            {
                Call(f, "extShowXButton");
                // Registered before BrowseButtonClicked, which opens the file dialog. The handler
                // types the image path into the dialog's editable combo box and presses Open, so
                // the call returns that path.
                WhenShown(typeof(CommonDialog).GetNestedType("DialogForm", System.Reflection.BindingFlags.NonPublic), browse =>
                {
                    AllControls(browse).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = image;
                    AllControls(browse).OfType<Button>().First(b => b.Text.Contains("Open")).PerformClick();
                });
                Assert.Equal(image, Call(f, "BrowseButtonClicked"));
                // Expects 0.0 for the existing image, 1.0 for a local non-image file and 2.0 for a
                // web address.
                Assert.Equal(0.0, Call(f, "ValidateImagePath", image));
                Assert.Equal(1.0, Call(f, "ValidateImagePath", Path.Combine(d.Folder, "notes.txt")));
                Assert.Equal(2.0, Call(f, "ValidateImagePath", "http://example.org/map.png"));
                Call(f, "DoneClicked", "<P>Which is the capital?</P>", "2", image, new[] { "Paris" }, new[] { "Lyon", "Paris", "Nice" }, "true", "");
            });
            quiz = QuizNode(d, "258");
            Assert.Equal("2", quiz.SelectSingleNode("QuizType").InnerText);
            Assert.Equal(image, quiz.SelectSingleNode("Image").InnerText);
            Assert.Equal("true", quiz.SelectSingleNode("RandomAnswers").InnerText);
            Assert.Equal(new[] { "Lyon", "Paris", "Nice" }, Texts(quiz, "Choices/Choice"));
            Assert.Equal(new[] { "Paris" }, Texts(quiz, "Answers/Answer"));
            // Inserting a quiz also writes slideWidth into the presentation file.
            Assert.Contains("slideWidth", File.ReadAllText(d.PresentationFile));
        }

        [Fact]
        public void InsertOnASlideWithAQuizEditsItAndCanRemoveIt()
        {
            // Two stored quizzes show that RemoveQuiz deletes only the entry for slide 257.
            DialogDriver d = new DialogDriver("<Quizzes>" + Quiz("257", "Old") + Quiz("258", "Other") + "</Quizzes>");
            Run(d.Start("InsertQuiz", 257), f =>
            {
                Call(f, "extShowXButton");
                Assert.Equal(2.0, Call(f, "GetMode"));
                Assert.Equal(2.0, Call(f, "GetType"));
                Assert.Equal("<P>Old</P>", Call(f, "GetQuestion"));
                // Choices and answers come back as List<object> in their stored order.
                Assert.Equal(new List<object> { "A", "B" }, Call(f, "GetChoices"));
                Assert.Equal(new List<object> { "B" }, Call(f, "GetAnswers"));
                Call(f, "RemoveQuiz");
            });
            Assert.Null(QuizNode(d, "257"));
            Assert.NotNull(QuizNode(d, "258"));
        }

        [Fact]
        public void EditAddsTheExplanationThatAStoredQuizLacks()
        {
            // The seed has its Explanation element removed. The later assertion shows that saving
            // adds a missing child, not only updates existing ones.
            DialogDriver d = new DialogDriver("<Quizzes>" + Quiz("257", "Old").Replace("<Explanation>Because</Explanation>", "") + "</Quizzes>");
            Run(d.Start("InsertQuiz", 257), f =>
            {
                Call(f, "extShowXButton");
                Call(f, "DoneClicked", "<P>New</P>", "2", "", new[] { "B" }, new[] { "A", "B" }, "false", "Because B.");
            });
            Assert.Equal("Because B.", QuizNode(d, "257").SelectSingleNode("Explanation").InnerText);
        }

        [Fact]
        public void ManageEditsMovesAndDeletesQuizzes()
        {
            DialogDriver d = new DialogDriver("<Quizzes>" + Quiz("256", "First") + Quiz("257", "Second") + Quiz("258", "Third") + "</Quizzes>");
            Run(d.Start("ManageQuiz", 256), f =>
            {
                Call(f, "extShowXButton");
                Assert.Equal(3.0, Call(f, "GetNumQuizzes"));
                Assert.Equal("257", Call(f, "GetQuizSlideId", 1));
                Assert.Equal("2", Call(f, "GetQuizType", 1));
                Assert.Equal("Second", Call(f, "GetQuizContent", 1));

                // Must be registered before extOpenEditQuiz("0"), which opens the editor for row 0
                // (slide 256). The edit changes the type to 1 and leaves no choices.
                WhenShown(typeof(TelbeTra.EditQuiz), e =>
                {
                    Call(e, "extShowXButton");
                    Assert.Equal(3.0, Call(e, "GetMode"));
                    Assert.Equal("<P>First</P>", Call(e, "GetQuestion"));
                    Call(e, "DoneClicked", "<P>First, edited</P>", "1", "", new[] { "one" }, new string[0], "false", "Edited.");
                });
                Call(f, "extOpenEditQuiz", "0");
                // The manager reports the edited content as plain text, without the <P> wrapper.
                Assert.Equal(true, Call(f, "extGetWasEditted"));
                Assert.Equal("First, edited", Call(f, "extGetEdittedContent"));
                Assert.Equal("1", Call(f, "extGetEdittedType"));

                // Updates are cleared, then set once per row. Row 0 keeps 256, row 1 is flagged
                // true and its quiz (257) is removed, and row 2 moves from 258 to 259. That is why
                // 258 is gone afterwards and 259 holds "Third".
                Call(f, "extResetUpdates");
                Call(f, "extSetUpdate", "0", "false", "256");
                Call(f, "extSetUpdate", "1", "true", "257");
                Call(f, "extSetUpdate", "2", "false", "259");
                Assert.Equal(0.0, Call(f, "extSaveData"));
                Call(f, "extDoClose");
            });

            XmlNode first = QuizNode(d, "256");
            Assert.Equal("<P>First, edited</P>", first.SelectSingleNode("Question").InnerText);
            Assert.Equal("1", first.SelectSingleNode("QuizType").InnerText);
            Assert.Equal(new[] { "one" }, Texts(first, "Answers/Answer"));
            Assert.Null(first.SelectSingleNode("Choices"));
            Assert.Null(QuizNode(d, "257"));
            Assert.Null(QuizNode(d, "258"));
            Assert.Equal("<P>Third</P>", QuizNode(d, "259").SelectSingleNode("Question").InnerText);
        }
    }
}
