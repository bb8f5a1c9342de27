using System.Windows.Forms;
using System.Xml;
using TelbeTra.Base;

namespace TelbeTra {
    /// <summary>
    /// Exports the given player nodes to a zip (ImportExportTemplate in export mode)
    /// </summary>
    public class ExportTemplate : ImportExportTemplate {

        public ExportTemplate(XmlNodeList anXMLNodeList) : base(anXMLNodeList) {
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            if( disposing && components != null ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
