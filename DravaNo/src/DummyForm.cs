using System.Drawing;
using System.Windows.Forms;

namespace TelbeTra
{
    /// <summary>
    /// A placeholder dialog for a command that has no dialog yet: shows a title and a description.
    /// </summary>
    public class DummyForm : Form
    {
        public DummyForm()
            : this("Coral", "")
        {
        }

        public DummyForm(string aTitle, string aDescription)
        {
            Label lblDescription = new Label();
            lblDescription.Text = aDescription;
            lblDescription.Dock = DockStyle.Fill;
            lblDescription.Padding = new Padding(12);
            this.Controls.Add(lblDescription);
            this.ClientSize = new Size(320, 120);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = aTitle;
        }
    }
}
