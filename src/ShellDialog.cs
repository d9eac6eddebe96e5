/*
 * Hosts a DeckWorkspace that fills the dialog, so showing a smart part in that workspace adds a
 * control and makes the dialog appear. When the user closes the dialog, it is only hidden and its
 * workspace emptied, so the same form is reused for the next smart part.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.WinForms;

namespace NORRATRA.Shell
{
    public class ShellDialog : Form
    {
        private DeckWorkspace _dialogWorkspace;

        public ShellDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>The workspace whose smart parts this dialog shows.</summary>
        public DeckWorkspace DialogWorkspace
        {
            get
            {
                return _dialogWorkspace;
            }
        }

        private void DialogWorkspace_ControlAdded(object sender, ControlEventArgs e)
        {
            this.Show();
        }

        private void ShellDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closes for other reasons, such as the application exiting or Windows shutting down,
            // are not cancelled and go ahead normally.
            if (e.CloseReason != CloseReason.UserClosing)
                return;

            // keep the dialog; a later Show of a smart part adds it again and shows the dialog
            e.Cancel = true;
            this.Hide();
            this._dialogWorkspace.Controls.Clear();
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this._dialogWorkspace = new DeckWorkspace();
            this.SuspendLayout();
            this._dialogWorkspace.Dock = DockStyle.Fill;
            this._dialogWorkspace.Name = "DialogWorkspace";
            this._dialogWorkspace.ControlAdded += new ControlEventHandler(this.DialogWorkspace_ControlAdded);
            this.ClientSize = new Size(400, 300);
            this.Controls.Add(this._dialogWorkspace);
            this.Name = "ShellDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "NORRATRA";
            this.FormClosing += new FormClosingEventHandler(this.ShellDialog_FormClosing);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
