/*
 * Carries details of a narration recording failure: a source string, the file involved and a slide
 * ID. All three are set through properties after construction. FileInQuestion starts empty,
 * SourceString starts null and SlideID starts at zero.
 */
using System;

namespace TelbeTra.NarrationHandlers
{
    class RecordNarrationException : Exception
    {
        private string strSource;
        private string strFileInQuestion = "";
        private int intSlideID;

        public RecordNarrationException() { }

        public String SourceString
        {
            get { return strSource; }
            set { strSource = value; }
        }

        public String FileInQuestion
        {
            get { return strFileInQuestion; }
            set { strFileInQuestion = value; }
        }

        public int SlideID
        {
            get { return intSlideID; }
            set { intSlideID = value; }
        }
    }
}
