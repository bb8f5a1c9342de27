using System.Xml;

namespace TelbeTra.Base
{
    /// <summary>
    /// The data of one slide's quiz, as the quiz editor and ManageQuiz hand it on.
    /// </summary>
    public class QuizData
    {
        public int index;
        public bool deleteFlag;
        public int newSlideId;
        public string slideId;
        public Constants.QuizType quizType;
        public string content;
        public string image;
        public string explanation;
        public string randomizeAnswers;
        public string[] choices;
        public string[] answers;
        public XmlNode node;
    }
}
