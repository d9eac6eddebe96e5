/*
 * A white, borderless splash form centred on screen and kept off the taskbar, with a fixed title
 * and a message line that callers set through Msg to report start-up progress.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NORRATRA.Shell
{
    public class Splash : Form
    {
        private Label lblTitle;
        private Label lblMsg;

        public Splash()
        {
            this.InitializeComponent();
        }

        /// <summary>The start-up step shown on the splash screen.</summary>
        public string Msg
        {
            get
            {
                return this.lblMsg.Text;
            }
            set
            {
                this.lblMsg.Text = value;
            }
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblTitle = new Label();
            this.lblMsg = new Label();
            this.SuspendLayout();
            this.lblTitle.Font = new Font("Arial", 18F, FontStyle.Bold);
            this.lblTitle.Location = new Point(12, 20);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(336, 40);
            this.lblTitle.Text = "NORRATRA";
            this.lblTitle.TextAlign = ContentAlignment.MiddleCenter;
            this.lblMsg.Location = new Point(12, 80);
            this.lblMsg.Name = "lblMsg";
            this.lblMsg.Size = new Size(336, 20);
            this.lblMsg.Text = "Starting ...";
            this.lblMsg.TextAlign = ContentAlignment.MiddleCenter;
            this.BackColor = Color.White;
            this.ClientSize = new Size(360, 120);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblMsg);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "Splash";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Splash";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
