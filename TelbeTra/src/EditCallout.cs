/*
 * Provides the form for editing a callout; beyond choosing its mode, it adds only designer
 * disposal to the base form. Constructors without file details take them from Globals. The
 * five-argument constructor gives EditFromManage and ignores its bool; the four-argument one,
 * which the parameterless and single-int constructors also reach, gives EditFromMenu.
 */
using System.ComponentModel;
using System.Windows.Forms;
using TelbeTra.Base;
using log4net;

namespace TelbeTra
{
    public class EditCallout : BaseInsertEditCalloutForm
    {
        private System.ComponentModel.IContainer components = null;
        public EditCallout()
            : this(Globals.PPTFILEPATH, Globals.PPTFILENAME, Globals.PPTJUPFILEFOLDER, Globals.SELECTEDSLIDEID)
        {

        }

        public EditCallout(int aSlideID, bool isNotCalledFromTheMenu)
            : this(Globals.PPTFILEPATH, Globals.PPTFILENAME, Globals.PPTJUPFILEFOLDER, aSlideID, isNotCalledFromTheMenu)
        {

        }

        public EditCallout(int aSlideID)
            : this(Globals.PPTFILEPATH, Globals.PPTFILENAME, Globals.PPTJUPFILEFOLDER, aSlideID)
        {

        }

        public EditCallout(string aFilePath, string aFileName, string aBelmevelFolderFilePath, int aSlideID, bool isNotCalledFromTheMenu)
            : base(aFilePath, aFileName, aBelmevelFolderFilePath, aSlideID, CalloutFormMode.EditFromManage)
        {

        }

        public EditCallout(string aFilePath, string aFileName, string aBelmevelFolderFilePath, int aSlideID)
            : base(aFilePath, aFileName, aBelmevelFolderFilePath, aSlideID, CalloutFormMode.EditFromMenu)
        {

        }


        /// <summary>
        /// Disposes the designer container first, then lets the base form release its own
        /// resources.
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
