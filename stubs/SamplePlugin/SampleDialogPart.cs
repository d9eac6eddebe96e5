// Stand-in plug-in for other teams' plug-ins: a small smart part shown in DialogWorkspace.
using System.Windows.Forms;

namespace SamplePlugin
{
    public class SampleDialogPart : UserControl
    {
        public SampleDialogPart()
        {
            Label label = new Label();
            label.Dock = DockStyle.Fill;
            label.Text = "Sample dialog";
            this.Controls.Add(label);
            this.Size = new System.Drawing.Size(200, 60);
        }
    }
}
