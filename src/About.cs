/*
 * Fixed-size dialog showing the product name and this assembly's version; the one OK button is
 * both accept and cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NORRATRA.Shell
{
    public class About : Form
    {
        private Label lblName;
        private Label lblVersion;
        private Button btnOK;

        public About()
        {
            this.InitializeComponent();

            this.lblVersion.Text = "Version " + typeof(About).Assembly.GetName().Version.ToString();
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblName = new Label();
            this.lblVersion = new Label();
            this.btnOK = new Button();
            this.SuspendLayout();
            this.lblName.Font = new Font("Arial", 12F, FontStyle.Bold);
            this.lblName.Location = new Point(12, 12);
            this.lblName.Name = "lblName";
            this.lblName.Size = new Size(256, 24);
            this.lblName.Text = "NORRATRA - Life Science Grid";
            this.lblVersion.Location = new Point(12, 44);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new Size(256, 20);
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(193, 76);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = "OK";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnOK;
            this.ClientSize = new Size(280, 111);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "About";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "About NORRATRA";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
