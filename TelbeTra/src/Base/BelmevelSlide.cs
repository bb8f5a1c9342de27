/*
 * Holds one slide's properties as strings in a Fields collection keyed by the static name
 * constants, with typed properties that parse on read and format on write. All constructors chain
 * to the four-argument one, which adds all five key names before setting values through the
 * properties. Equality compares only SlideID.
 */
using System;
using System.Collections.Generic;
using Ppt = Microsoft.Office.Interop.PowerPoint;

namespace TelbeTra.Base
{
    public class BelmevelSlide
    {
        private Fields fields;

        /// <summary>
        /// Gives an empty title, Presented and Outlined true, and SlideID 1.
        /// </summary>
        public BelmevelSlide()
            : this("")
        {
        }

        /// <summary>
        /// Chains with Presented and Outlined true and SlideID 1.
        /// </summary>
        public BelmevelSlide(String SlideTitle)
            : this(SlideTitle, true, true, 1)
        {
        }

        /// <summary>
        /// Constructor that uses SlideID to set the slide title to "(untitled)".
        /// </summary>
        /// <param name="SlideID">The Slide's ID.</param>
        public BelmevelSlide(int SlideID)
            : this("(untitled)", true, true, SlideID)
        {
        }

        private LinkedList<Callouts> lstCallouts = new LinkedList<Callouts>();
        private LinkedList<Attachments> lstAttachments = new LinkedList<Attachments>();

        public BelmevelSlide(String SlideTitle, bool Presented, bool Outlined, int SlideID)
        {
            // The key names are added before the setters below run, so each setter writes to a key
            // that is already in the collection.
            fields = new Fields();
            fields.Add(SLIDE_TITLE);
            fields.Add(PRESENTED);
            fields.Add(OUTLINED);
            fields.Add(SLIDE_ID);
            fields.Add(THUMBNAIL_NAME);

            this.SlideTitle = SlideTitle;
            this.Presented = Presented;
            this.Outlined = Outlined;
            this.SlideID = SlideID;
            // The thumbnail name has no constructor parameter and starts empty.
            this.ThumbnailName = "";
        }

        // Slide fields. These are the names of the slide fields used
        // in the XML file and the routines that call slide fields.
        public static String SLIDE_TITLE = "Title";
        public static String PRESENTED = "PublishSlide";
        public static String OUTLINED = "DisplayInTOC";
        public static String SLIDE_ID = "id";
        public static String THUMBNAIL_NAME = "ThumbnailName";

        public String SlideTitle
        {
            get { return fields[SLIDE_TITLE]; }
            set { fields[SLIDE_TITLE] = value; }
        }

        public bool Presented
        {
            // The setter stores "True" or "False". Boolean.Parse throws FormatException on any
            // other text, such as a value written directly through the Fields property.
            get { return Boolean.Parse(fields[PRESENTED]); }
            set { fields[PRESENTED] = value.ToString(); }
        }

        public bool Outlined
        {
            get { return Boolean.Parse(fields[OUTLINED]); }
            set { fields[OUTLINED] = value.ToString(); }
        }

        public int SlideID
        {
            // int.Parse throws FormatException if the stored text is not an integer, for example
            // "abc" placed through Fields.
            get { return int.Parse(fields[SLIDE_ID]); }
            set
            {
                fields[SLIDE_ID] = value.ToString();
            }
        }

        public String ThumbnailName
        {
            get { return fields[THUMBNAIL_NAME]; }
            set { fields[THUMBNAIL_NAME] = value; }
        }

        /// <summary>
        /// Returns the live collection, so edits made through it change what the typed properties
        /// return.
        /// </summary>
        public Fields Fields
        {
            get { return fields; }
        }

        /// <summary>
        /// Two slides with different titles but the same SlideID are equal. A non-slide argument
        /// fails the cast, and the catch turns that into false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            try
            {
                return ((BelmevelSlide)obj).SlideID == this.SlideID;
            }
            catch (InvalidCastException)
            {
                return false;
            }
        }
    }

    class Callouts
    {
    }

    class Attachments
    {
    }


}
