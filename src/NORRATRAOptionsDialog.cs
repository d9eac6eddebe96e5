/*
 * Lists plugins on the left and docks the selected plugin's configuration control into the right
 * panel. Switching plugins removes one control from the panel and adds another, without recreating
 * them, so each control keeps its edits while the dialog is open. OK and Cancel only set
 * DialogResult; reading or applying settings is up to the caller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NORRATRA.Core;

namespace NORRATRA.Shell
{
    public class NORRATRAOptionsDialog : Form
    {
        private Dictionary<NORRATRAPlugin, ILSGConfigurationGUI> _plugins;

        private ListBox lstPlugins;
        private Panel pnlConfig;
        private Panel pnlButtons;
        private Button btnOK;
        private Button btnCancel;

        public NORRATRAOptionsDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>Each plugin with its configuration control.</summary>
        public Dictionary<NORRATRAPlugin, ILSGConfigurationGUI> Plugins
        {
            get
            {
                return _plugins;
            }
            set
            {
                _plugins = value;

                // Removes the control of the previous set of plugins before the list is refilled.
                this.pnlConfig.Controls.Clear();
                this.lstPlugins.Items.Clear();
                if (_plugins == null)
                    return;

                foreach (NORRATRAPlugin p in _plugins.Keys)
                    this.lstPlugins.Items.Add(p);

                // Selecting the first entry raises SelectedIndexChanged, which shows its control;
                // an empty dictionary leaves the panel blank.
                if (this.lstPlugins.Items.Count > 0)
                    this.lstPlugins.SelectedIndex = 0;
            }
        }

        private void lstPlugins_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clear removes the control without disposing it, so it can be added again when its
            // plugin is reselected.
            this.pnlConfig.Controls.Clear();

            NORRATRAPlugin p = (NORRATRAPlugin)this.lstPlugins.SelectedItem;
            if (p == null)
                return;

            // Throws if a value is not a Control.
            Control config = (Control)_plugins[p];
            config.Dock = DockStyle.Fill;
            this.pnlConfig.Controls.Add(config);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lstPlugins = new ListBox();
            this.pnlConfig = new Panel();
            this.pnlButtons = new Panel();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            this.lstPlugins.DisplayMember = "Name";
            this.lstPlugins.Dock = DockStyle.Left;
            this.lstPlugins.Name = "lstPlugins";
            this.lstPlugins.Size = new Size(150, 320);
            this.lstPlugins.SelectedIndexChanged += new EventHandler(this.lstPlugins_SelectedIndexChanged);
            this.pnlConfig.Dock = DockStyle.Fill;
            this.pnlConfig.Name = "pnlConfig";
            this.pnlButtons.Controls.Add(this.btnOK);
            this.pnlButtons.Controls.Add(this.btnCancel);
            this.pnlButtons.Dock = DockStyle.Bottom;
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new Size(520, 40);
            this.btnOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(352, 8);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = "OK";
            this.btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(433, 8);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(520, 360);
            this.Controls.Add(this.pnlConfig);
            this.Controls.Add(this.lstPlugins);
            this.Controls.Add(this.pnlButtons);
            this.MinimizeBox = false;
            this.Name = "NORRATRAOptionsDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Options";
            this.pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
