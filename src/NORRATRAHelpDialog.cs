/*
 * Shows plugin help: a list of plugins on the left and, on the right, the selected plugin's name,
 * a blank line and its description. Plugins and SelectedPlugin both call SelectPlugin, so they can
 * be set in either order and the matching entry is still highlighted. Apps is only stored; nothing
 * in this form reads it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NORRATRA.Core;

namespace NORRATRA.Shell
{
    public class NORRATRAHelpDialog : Form
    {
        private NORRATRAPlugin[] _plugins;
        private NORRATRAApplication[] _apps;
        private NORRATRAPlugin _selectedPlugin;

        private ListBox lstPlugins;
        private TextBox txtHelp;

        public NORRATRAHelpDialog()
        {
            this.InitializeComponent();
        }

        #region Public Properties

        public NORRATRAPlugin[] Plugins
        {
            get
            {
                return _plugins;
            }
            set
            {
                _plugins = value;

                this.lstPlugins.Items.Clear();
                if (_plugins != null)
                    this.lstPlugins.Items.AddRange(_plugins);

                // Reapplies the selection, so a SelectedPlugin set before Plugins is still
                // highlighted.
                this.SelectPlugin();
            }
        }

        public NORRATRAApplication[] Apps
        {
            get
            {
                return _apps;
            }
            set
            {
                _apps = value;
            }
        }

        /// <summary>The plugin whose help is shown; null for none.</summary>
        public NORRATRAPlugin SelectedPlugin
        {
            get
            {
                return _selectedPlugin;
            }
            set
            {
                _selectedPlugin = value;
                this.SelectPlugin();
            }
        }

        #endregion

        /// <summary>
        /// Resets to no selection and a prompt, then selects the entry whose Id equals the selected
        /// plugin's Id. Selecting it raises SelectedIndexChanged, which replaces the prompt with
        /// that plugin's help. If no entry matches, the prompt stays. If several match, the last
        /// one wins because the loop does not break.
        /// </summary>
        private void SelectPlugin()
        {
            // Clearing the selection raises SelectedIndexChanged with no item, which the handler
            // ignores, so the prompt set next is kept.
            this.lstPlugins.SelectedIndex = -1;
            this.txtHelp.Text = "Select a plugin to see its help.";

            if (_selectedPlugin == null)
                return;

            for (int i = 0; i < this.lstPlugins.Items.Count; i++)
            {
                if (((NORRATRAPlugin)this.lstPlugins.Items[i]).Id == _selectedPlugin.Id)
                    this.lstPlugins.SelectedIndex = i;
            }
        }

        private void lstPlugins_SelectedIndexChanged(object sender, EventArgs e)
        {
            NORRATRAPlugin p = (NORRATRAPlugin)this.lstPlugins.SelectedItem;

            // With no selected item the text is left as it is, which after SelectPlugin is the
            // prompt.
            if (p != null)
                this.txtHelp.Text = p.Name + Environment.NewLine + Environment.NewLine + p.Description;
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lstPlugins = new ListBox();
            this.txtHelp = new TextBox();
            this.SuspendLayout();
            this.lstPlugins.DisplayMember = "Name";
            this.lstPlugins.Dock = DockStyle.Left;
            this.lstPlugins.Name = "lstPlugins";
            this.lstPlugins.Size = new Size(160, 300);
            this.lstPlugins.TabIndex = 0;
            this.lstPlugins.SelectedIndexChanged += new EventHandler(this.lstPlugins_SelectedIndexChanged);
            this.txtHelp.Dock = DockStyle.Fill;
            this.txtHelp.Multiline = true;
            this.txtHelp.Name = "txtHelp";
            this.txtHelp.ReadOnly = true;
            this.txtHelp.ScrollBars = ScrollBars.Vertical;
            this.txtHelp.TabIndex = 1;
            this.ClientSize = new Size(520, 300);
            this.Controls.Add(this.txtHelp);
            this.Controls.Add(this.lstPlugins);
            this.Name = "NORRATRAHelpDialog";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "NORRATRA Help";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
