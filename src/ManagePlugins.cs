/*
 * Lets the user choose applications and private plugins from two checked lists. The caller sets
 * Apps, Plugins and CurrentUser in any order. Each setter rebuilds both lists and pre-checks
 * entries whose Id matches one in the user's Applications or Plugins. Clicking OK copies the
 * checked entries, in list order, into SelectedApps and SelectedPlugins before the dialog closes
 * with OK. Cancel leaves those arrays as they were, which is null until OK has been clicked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NORRATRA.Core;

namespace NORRATRA.Shell
{
    public class ManagePlugins : Form
    {
        private NORRATRAPlugin[] _plugins;
        private NORRATRAApplication[] _apps;
        private NORRATRAUser _currentUser;
        /// <summary>
        /// Null until OK is clicked; Cancel does not touch it.
        /// </summary>
        private NORRATRAPlugin[] _selectedPlugins;
        private NORRATRAApplication[] _selectedApps;

        private Label lblApps;
        private Label lblPlugins;
        private CheckedListBox clbApps;
        private CheckedListBox clbPlugins;
        private Button btnOK;
        private Button btnCancel;

        public ManagePlugins()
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
                // Every setter refills both lists, so any checks the user has already made are
                // lost; set these before showing the dialog.
                this.FillLists();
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
                this.FillLists();
            }
        }

        /// <summary>The user whose applications and plugins are checked; may be null.</summary>
        public NORRATRAUser CurrentUser
        {
            get
            {
                return _currentUser;
            }
            set
            {
                _currentUser = value;
                this.FillLists();
            }
        }

        public NORRATRAPlugin[] SelectedPlugins
        {
            get
            {
                return _selectedPlugins;
            }
        }

        public NORRATRAApplication[] SelectedApps
        {
            get
            {
                return _selectedApps;
            }
        }

        #endregion

        /// <summary>
        /// Checks an entry when any checkedItems element has the same Id, so distinct objects with
        /// equal Ids still match. For example, items with Ids 1, 2 and 3 and checkedItems with Id 2
        /// leave only the second entry checked. Null items leaves the list empty. Null checkedItems
        /// leaves every entry unchecked.
        /// </summary>
        private static void Fill(CheckedListBox list, NORRATRAObject[] items, NORRATRAObject[] checkedItems)
        {
            list.Items.Clear();

            if (items == null)
                return;

            foreach (NORRATRAObject item in items)
            {
                bool isChecked = false;

                if (checkedItems != null)
                {
                    foreach (NORRATRAObject c in checkedItems)
                    {
                        // The loop does not stop at the first match, so duplicate Ids in
                        // checkedItems make no difference.
                        if (c.Id == item.Id)
                            isChecked = true;
                    }
                }

                // Stores the object itself, which the list shows through DisplayMember "Name";
                // btnOK_Click casts it back.
                list.Items.Add(item, isChecked);
            }
        }

        private void FillLists()
        {
            // With no current user, nothing is pre-checked.
            Fill(this.clbApps, _apps, _currentUser == null ? null : _currentUser.Applications);
            Fill(this.clbPlugins, _plugins, _currentUser == null ? null : _currentUser.Plugins);
        }

        /// <summary>
        /// Runs before the form closes, because btnOK carries DialogResult.OK and Click is handled
        /// first.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            List<NORRATRAApplication> apps = new List<NORRATRAApplication>();
            // Each cast holds because Fill put only the objects from Apps and Plugins into these
            // lists.
            foreach (object o in this.clbApps.CheckedItems)
                apps.Add((NORRATRAApplication)o);

            List<NORRATRAPlugin> plugins = new List<NORRATRAPlugin>();
            foreach (object o in this.clbPlugins.CheckedItems)
                plugins.Add((NORRATRAPlugin)o);

            _selectedApps = apps.ToArray();
            _selectedPlugins = plugins.ToArray();
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblApps = new Label();
            this.lblPlugins = new Label();
            this.clbApps = new CheckedListBox();
            this.clbPlugins = new CheckedListBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblApps.Location = new Point(12, 9);
            this.lblApps.Name = "lblApps";
            this.lblApps.Size = new Size(200, 16);
            this.lblApps.Text = "Applications:";
            this.lblPlugins.Location = new Point(224, 9);
            this.lblPlugins.Name = "lblPlugins";
            this.lblPlugins.Size = new Size(200, 16);
            this.lblPlugins.Text = "Private plugins:";
            this.clbApps.CheckOnClick = true;
            this.clbApps.DisplayMember = "Name";
            this.clbApps.Location = new Point(12, 28);
            this.clbApps.Name = "clbApps";
            this.clbApps.Size = new Size(200, 214);
            this.clbPlugins.CheckOnClick = true;
            this.clbPlugins.DisplayMember = "Name";
            this.clbPlugins.Location = new Point(224, 28);
            this.clbPlugins.Name = "clbPlugins";
            this.clbPlugins.Size = new Size(200, 214);
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(268, 252);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(349, 252);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(436, 287);
            this.Controls.Add(this.lblApps);
            this.Controls.Add(this.lblPlugins);
            this.Controls.Add(this.clbApps);
            this.Controls.Add(this.clbPlugins);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ManagePlugins";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Applications/Plugins";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
