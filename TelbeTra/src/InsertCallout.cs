/*
 * A dialog for inserting a callout on a slide: its constructors pass the presentation's path, file
 * name, settings folder and a slide id to BaseInsertEditCalloutForm in CalloutFormMode.Insert,
 * taking from Globals whatever the caller does not give.
 */
using System.ComponentModel;
using System.Windows.Forms;
using TelbeTra.Base;

namespace TelbeTra
{
    public class InsertCallout : BaseInsertEditCalloutForm
    {
        private System.ComponentModel.IContainer components = null;
        public InsertCallout()
            : this(Globals.PPTFILEPATH, Globals.PPTFILENAME, Globals.PPTJUPFILEFOLDER, Globals.SELECTEDSLIDEID)
        {

        }

        public InsertCallout(int aSlideID)
            : this(Globals.PPTFILEPATH, Globals.PPTFILENAME, Globals.PPTJUPFILEFOLDER, aSlideID)
        {

        }

        public InsertCallout(string aFilePath, string aFileName, string aBelmevelFolderFilePath, int aSlideID)
            : base(aFilePath, aFileName, aBelmevelFolderFilePath, aSlideID, CalloutFormMode.Insert)
        {

        }


        /// <summary>
        /// Disposes the component container only when disposing and it exists, then lets the base
        /// clean up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }

}
