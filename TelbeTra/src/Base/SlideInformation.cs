using System;

namespace TelbeTra.Base
{
    class SlideInformation
    {
        //FIELDS
        private int intIndex;
        private int intID;
        private string strSlideTitle;
        private int intAnimationCount;
        private bool bHasNarration;

        public SlideInformation()
        {
         
        }

        /// <summary>
        /// Index of the slide.
        /// </summary>
        public int Index
        {
            get { return intIndex; }
            set { intIndex = value; }
        }

        /// <summary>
        /// ID of the slide.
        /// </summary>
        public int ID
        {
            get { return intID; }
            set { intID = value; }
        }

        /// <summary>
        /// How many animation frames are on this slide (excludes initial frame).
        /// </summary>
        public int AnimationCount
        {
            get { return intAnimationCount; }
            set { intAnimationCount = value; }
        }

        /// <summary>
        /// Slide title
        /// </summary>
        public string SlideTitle
        {
            get { return strSlideTitle; }
            set { strSlideTitle = value; }
        }

        /// <summary>
        /// If this slide has any associated narration.
        /// </summary>
        public bool HasNarration
        {
            get { return bHasNarration; }
            set { bHasNarration = value; }
        }
    }
}
