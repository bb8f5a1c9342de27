using System.IO;
using Microsoft.Office.Interop.PowerPoint;
using Xunit;

namespace Coral.Tests
{
    /// <summary>The Office stand-in's presentation file: open, change, save, reopen.</summary>
    public class OfficeStandInTests
    {
        public OfficeStandInTests()
        {
            TestEnvironment.Init();
        }

        [Fact]
        public void SavedTagAndTextAreThereWhenReopened()
        {
            string file = Path.Combine(TestEnvironment.NewTempDir("office"), "lesson.ppt");
            File.WriteAllText(file,
                "<presentation><slide id='300' layout='ppLayoutTitleOnly'><tags><tag name='COR_TYPE' value='quiz'/></tags>" +
                "<shape id='2' name='Title 1' type='msoPlaceholder' placeholder='ppPlaceholderTitle'><text><p>Old title</p></text></shape>" +
                "</slide></presentation>");
            Application app = new Application();
            Presentation pres = app.Presentations.Open(file);
            Slide slide = pres.Slides.FindBySlideID(300);
            Assert.Equal("quiz", slide.Tags["cor_type"]);
            slide.Tags.Add("COR_TYPE", "callout");
            slide.Shapes.Title.TextFrame.TextRange.Text = "New title";
            pres.Save();
            pres.Close();

            pres = new ApplicationClass().Presentations.Open(file);
            Assert.Equal("callout", pres.Slides[1].Tags["COR_TYPE"]);
            Assert.Equal("New title", pres.Slides[1].Shapes.Title.TextFrame.TextRange.Text);
            pres.Close();
        }
    }
}
