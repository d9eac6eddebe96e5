// Stand-in plug-in for other teams' plug-ins: its page in Tools > Options.
using System.Windows.Forms;
using NORRATRA.Core;

namespace SamplePlugin
{
    public class SampleConfiguration : UserControl, ILSGConfigurationGUI
    {
        private Label lblGreeting;
        private TextBox txtGreeting;

        public SampleConfiguration()
        {
            this.InitializeComponent();
        }

        [NORRATRAConfigurableProperty(UserOverridable = true)]
        public string Greeting
        {
            get { return this.txtGreeting.Text; }
            set { this.txtGreeting.Text = value; }
        }

        public void Init(bool readOnly)
        {
            this.txtGreeting.ReadOnly = readOnly;
        }

        private void InitializeComponent()
        {
            this.lblGreeting = new Label();
            this.txtGreeting = new TextBox();
            this.SuspendLayout();
            this.lblGreeting.Location = new System.Drawing.Point(8, 11);
            this.lblGreeting.Size = new System.Drawing.Size(60, 20);
            this.lblGreeting.Text = "Greeting:";
            this.txtGreeting.Location = new System.Drawing.Point(72, 8);
            this.txtGreeting.Name = "txtGreeting";
            this.txtGreeting.Size = new System.Drawing.Size(200, 20);
            this.Controls.Add(this.lblGreeting);
            this.Controls.Add(this.txtGreeting);
            this.Name = "SampleConfiguration";
            this.Size = new System.Drawing.Size(290, 40);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
