using System.ComponentModel;
using System.Windows.Forms;

namespace TelbeTra
{
    /// <summary>
    /// Summary description for InsertQuiz.
    /// </summary>
    public class InsertQuiz : BaseInsertEditQuizForm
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
        public InsertQuiz():this(TelbeTra.Base.Globals.PPTFILEPATH,TelbeTra.Base.Globals.PPTFILENAME,
            TelbeTra.Base.Globals.PPTJUPFILEFOLDER,TelbeTra.Base.Globals.SELECTEDSLIDEID)
        {
            
        }
        public InsertQuiz(int aSlideID):this(TelbeTra.Base.Globals.PPTFILEPATH,TelbeTra.Base.Globals.PPTFILENAME,
            TelbeTra.Base.Globals.PPTJUPFILEFOLDER,aSlideID)
        {
			
        }
        public InsertQuiz(string aFilePath,string aFileName,string aBelmevelFolderFilePath,int aSlideID):
            base(aFilePath,aFileName,aBelmevelFolderFilePath,aSlideID,QuizMode.InsertMode)
        {
       
        }
		
    }
}
