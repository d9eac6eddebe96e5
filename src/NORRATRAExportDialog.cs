/*
 * Collects export settings for a set of views. The caller sets SmartParts, which maps each
 * exportable view to its plugin, and ExportFormats. Views are listed as "plugin Name -
 * Description", all checked, and the user can reorder them with the move buttons, then pick a
 * format, a file name and whether to launch an application. btnOK has no DialogResult of its own,
 * so the dialog stays open until a non-blank file name is entered. Only then does OK fill the
 * result properties and set DialogResult itself. Until then the results stay null or false.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NORRATRA.Core;
using NORRATRA.Shell.Controls;

namespace NORRATRA.Shell
{
    public class NORRATRAExportDialog : Form
    {
        /// <summary>
        /// Each list item's Tag holds a key of this dictionary, so the plugin can be looked up
        /// again after the items are reordered.
        /// </summary>
        private Dictionary<ILSGExportable, NORRATRAPlugin> _smartParts;
        private NORRATRAExportFormat[] _exportFormats;
        /// <summary>
        /// Built on OK in list order, so it follows the user's move-up/move-down order, not the
        /// dictionary's order.
        /// </summary>
        private List<KeyValuePair<ILSGExportable, NORRATRAPlugin>> _selectedSmartParts;
        private NORRATRAExportFormat _exportFormat;
        private string _saveToFilename;
        private bool _launchApp;

        private ListViewUpDown lvViews;
        private Button btnMoveUp;
        private Button btnMoveDown;
        private Label lblFormat;
        private ComboBox cboFormat;
        private Label lblFile;
        private TextBox txtFile;
        private Button btnBrowse;
        private CheckBox chkLaunchApp;
        private Button btnOK;
        private Button btnCancel;

        public NORRATRAExportDialog()
        {
            this.InitializeComponent();
        }

        #region Public Properties

        /// <summary>The exportable views, each with its plugin.</summary>
        public Dictionary<ILSGExportable, NORRATRAPlugin> SmartParts
        {
            get
            {
                return _smartParts;
            }
            set
            {
                _smartParts = value;

                // Replaces any earlier entries; each view starts checked.
                this.lvViews.Items.Clear();
                if (_smartParts == null)
                    return;

                foreach (KeyValuePair<ILSGExportable, NORRATRAPlugin> kvp in _smartParts)
                {
                    // Reads the plugin's Name, so every value in the dictionary must be non-null.
                    ListViewItem item = new ListViewItem(kvp.Value.Name + " - " + kvp.Key.Description);
                    item.Tag = kvp.Key;
                    item.Checked = true;
                    this.lvViews.Items.Add(item);
                }
            }
        }

        public NORRATRAExportFormat[] ExportFormats
        {
            get
            {
                return _exportFormats;
            }
            set
            {
                _exportFormats = value;

                this.cboFormat.Items.Clear();
                // With a null or empty array the combo stays empty, SelectedItem is null, and
                // ExportFormat becomes null on OK.
                if (_exportFormats != null && _exportFormats.Length > 0)
                {
                    this.cboFormat.Items.AddRange(_exportFormats);
                    // Preselects the first format so a format is chosen by default.
                    this.cboFormat.SelectedIndex = 0;
                }
            }
        }

        /// <summary>The checked views, in the order of the list.</summary>
        public List<KeyValuePair<ILSGExportable, NORRATRAPlugin>> SelectedSmartParts
        {
            get
            {
                return _selectedSmartParts;
            }
        }

        public NORRATRAExportFormat ExportFormat
        {
            get
            {
                return _exportFormat;
            }
        }

        public string SaveToFilename
        {
            get
            {
                return _saveToFilename;
            }
        }

        public bool LaunchApp
        {
            get
            {
                return _launchApp;
            }
        }

        #endregion

        private void btnMoveUp_Click(object sender, EventArgs e)
        {
            this.lvViews.MoveUp();
        }

        private void btnMoveDown_Click(object sender, EventArgs e)
        {
            this.lvViews.MoveDown();
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            NORRATRAExportFormat format = (NORRATRAExportFormat)this.cboFormat.SelectedItem;

            // Without a format or extension, the save dialog gets no filter or default extension.
            if (format != null && !string.IsNullOrEmpty(format.FileExtension))
            {
                // Normalises the extension: "*.xml", ".xml" and "xml" all become "xml", which
                // gives the filter "Name (*.xml)|*.xml".
                string ext = format.FileExtension.TrimStart('*', '.');
                sfd.DefaultExt = ext;
                sfd.Filter = format.Name + " (*." + ext + ")|*." + ext;
            }

            // Starts from the typed name; cancelling the save dialog keeps the text box unchanged.
            sfd.FileName = this.txtFile.Text;
            if (sfd.ShowDialog(this) == DialogResult.OK)
                this.txtFile.Text = sfd.FileName;

            sfd.Dispose();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // A name of only spaces counts as blank; returning here leaves every result property
            // untouched and the dialog open.
            if (this.txtFile.Text.Trim().Length == 0)
            {
                MessageBox.Show("Please enter the name of the file to export to.", "Export", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            _selectedSmartParts = new List<KeyValuePair<ILSGExportable, NORRATRAPlugin>>();
            foreach (ListViewItem item in this.lvViews.Items)
            {
                if (item.Checked)
                {
                    ILSGExportable view = (ILSGExportable)item.Tag;
                    // The lookup succeeds because each Tag was taken from this same dictionary
                    // when SmartParts was set.
                    _selectedSmartParts.Add(new KeyValuePair<ILSGExportable, NORRATRAPlugin>(view, _smartParts[view]));
                }
            }

            _exportFormat = (NORRATRAExportFormat)this.cboFormat.SelectedItem;
            // Stored trimmed, for example "  out.xml " becomes "out.xml".
            _saveToFilename = this.txtFile.Text.Trim();
            _launchApp = this.chkLaunchApp.Checked;

            // Setting DialogResult on a modal form closes it and returns OK from ShowDialog.
            this.DialogResult = DialogResult.OK;
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lvViews = new ListViewUpDown();
            this.btnMoveUp = new Button();
            this.btnMoveDown = new Button();
            this.lblFormat = new Label();
            this.cboFormat = new ComboBox();
            this.lblFile = new Label();
            this.txtFile = new TextBox();
            this.btnBrowse = new Button();
            this.chkLaunchApp = new CheckBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lvViews.CheckBoxes = true;
            this.lvViews.HideSelection = false;
            this.lvViews.Location = new Point(12, 12);
            this.lvViews.MultiSelect = false;
            this.lvViews.Name = "lvViews";
            this.lvViews.Size = new Size(320, 160);
            this.lvViews.View = View.List;
            this.btnMoveUp.Location = new Point(338, 12);
            this.btnMoveUp.Name = "btnMoveUp";
            this.btnMoveUp.Size = new Size(82, 23);
            this.btnMoveUp.Text = "Move &Up";
            this.btnMoveUp.Click += new EventHandler(this.btnMoveUp_Click);
            this.btnMoveDown.Location = new Point(338, 41);
            this.btnMoveDown.Name = "btnMoveDown";
            this.btnMoveDown.Size = new Size(82, 23);
            this.btnMoveDown.Text = "Move &Down";
            this.btnMoveDown.Click += new EventHandler(this.btnMoveDown_Click);
            this.lblFormat.Location = new Point(12, 184);
            this.lblFormat.Name = "lblFormat";
            this.lblFormat.Size = new Size(60, 16);
            this.lblFormat.Text = "Format:";
            this.cboFormat.DisplayMember = "Name";
            this.cboFormat.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboFormat.Location = new Point(78, 181);
            this.cboFormat.Name = "cboFormat";
            this.cboFormat.Size = new Size(254, 21);
            this.lblFile.Location = new Point(12, 213);
            this.lblFile.Name = "lblFile";
            this.lblFile.Size = new Size(60, 16);
            this.lblFile.Text = "File:";
            this.txtFile.Location = new Point(78, 210);
            this.txtFile.Name = "txtFile";
            this.txtFile.Size = new Size(254, 20);
            this.btnBrowse.Location = new Point(338, 208);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new Size(30, 23);
            this.btnBrowse.Text = "...";
            this.btnBrowse.Click += new EventHandler(this.btnBrowse_Click);
            this.chkLaunchApp.Location = new Point(78, 238);
            this.chkLaunchApp.Name = "chkLaunchApp";
            this.chkLaunchApp.Size = new Size(254, 20);
            this.chkLaunchApp.Text = "Launch application";
            this.btnOK.Location = new Point(264, 268);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(345, 268);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(432, 303);
            this.Controls.Add(this.lvViews);
            this.Controls.Add(this.btnMoveUp);
            this.Controls.Add(this.btnMoveDown);
            this.Controls.Add(this.lblFormat);
            this.Controls.Add(this.cboFormat);
            this.Controls.Add(this.lblFile);
            this.Controls.Add(this.txtFile);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.chkLaunchApp);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NORRATRAExportDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Export";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
