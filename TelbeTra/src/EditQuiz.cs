using System.ComponentModel;
using System.Windows.Forms;

namespace TelbeTra
{
    /// <summary>
    /// Edits the quiz of a slide, from the menu or from ManageQuiz.
    /// </summary>
    public class EditQuiz : BaseInsertEditQuizForm
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
        public EditQuiz():this(TelbeTra.Base.Globals.PPTFILEPATH,TelbeTra.Base.Globals.PPTFILENAME,
            TelbeTra.Base.Globals.PPTJUPFILEFOLDER,TelbeTra.Base.Globals.SELECTEDSLIDEID,QuizMode.EditMode)
        {
            
        }
        public EditQuiz(int aSlideID, bool isNotCalledFromTheMenu):this(TelbeTra.Base.Globals.PPTFILEPATH,TelbeTra.Base.Globals.PPTFILENAME,
            TelbeTra.Base.Globals.PPTJUPFILEFOLDER,aSlideID,isNotCalledFromTheMenu ? QuizMode.EditModeFromManage : QuizMode.EditMode)
        {
			
        }
        public EditQuiz(string aFilePath,string aFileName,string aBelmevelFolderFilePath,int aSlideID,QuizMode mode):
            base(aFilePath,aFileName,aBelmevelFolderFilePath,aSlideID,mode)
        {
       
        }
		
    }
}
