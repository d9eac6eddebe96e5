using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace NORRATRA.Shell.Controls
{
    public class ListViewUpDown : System.Windows.Forms.ListView
    {
        // Required designer variable.
        private System.ComponentModel.IContainer components = null;

        // Declare the context menu item instances
        private MenuItem _miMoveDown;
        private MenuItem _miMoveUp;
        private bool _upDownEnabled = true;

        public ListViewUpDown()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Instantiate the MenuItem objects
            _miMoveUp = new MenuItem("Move Up", new EventHandler(this.ContextMenu_MoveItem));
            _miMoveDown = new MenuItem("Move Down", new EventHandler(this.ContextMenu_MoveItem));

            // Create the ContextMenu if doesn't already exist
            if (this.ContextMenu == null)
            {
                this.ContextMenu = new ContextMenu();
            }

            // Add the MenuItems to the ContextMenu
            this.ContextMenu.MenuItems.Add(_miMoveUp);
            this.ContextMenu.MenuItems.Add(_miMoveDown);

            // Create an event handler for the PopUp event of the context menu
            this.ContextMenu.Popup += new EventHandler(this.ContextMenu_Popup);

        }

        [DefaultValue(true)]
        [Description("Enable/Disable the functionality to move items up/down within the ListView")]
        [Category("Behavior")]
        public bool UpDownEnabled
        {
            get
            {
                return _upDownEnabled;
            }
            set
            {
                _upDownEnabled = value;

                // Reset the context menu items based upon the setting
                _miMoveUp.Enabled = value;
                // This only sets the menu state until the next popup. MoveSelectedItem checks
                // _upDownEnabled itself, so MoveUp and MoveDown called from code obey the flag
                // too.
                _miMoveDown.Enabled = value;
            }
        }

        #region Public Methods
        public void MoveDown()
        {
            MoveSelectedItem('D');
        }

        public void MoveUp()
        {
            MoveSelectedItem('U');
        }
        #endregion

        #region Control Events
        private void ContextMenu_MoveItem(object sender, EventArgs e)
        {
            if (sender == _miMoveUp)
            {
                MoveUp();
            }
            else if (sender == _miMoveDown)
            {
                MoveDown();
            }
        }


        #endregion

        /// <summary>
        /// Moves the single selected item one row by inserting a selected clone and removing the
        /// original. Does nothing when the feature is off, when zero or several items are selected,
        /// at either end of the list, or for any direction other than 'U' or 'D'.
        /// </summary>
        private void MoveSelectedItem(char upOrDown)
        {
            if (!_upDownEnabled)
            {
                return;
            }

            // Don't move if there are multiple items selected or no items in the ListView
            if (this.SelectedItems.Count != 1)
            {
                return;
            }

            // Determine which item was passed in.
            int currentIndex = this.SelectedIndices[0];

            // Determine if we're moving up or down
            int addValue;
            if (upOrDown.Equals('U'))
            {
                // Do not do anything if we're at the first item
                if (currentIndex == 0)
                {
                    return;
                }
                else
                {
                    // Inserting at currentIndex - 1 pushes the original down to currentIndex + 1.
                    // After it is removed, the clone sits at currentIndex - 1.
                    addValue = -1;
                }
            }
            else if (upOrDown.Equals('D'))
            {
                // Do not move the item if it's the last item
                if (currentIndex == Items.Count - 1)
                {
                    return;
                }
                else
                {
                    // The clone goes in before the original is removed, so it has to skip past the
                    // original. With the item at 3 of 6, the clone is inserted at 5, the original
                    // at 3 is removed, and the clone ends at 4.
                    addValue = 2;
                }
            }
            else
            {
                return;
            }

            // Get references to the items
            ListViewItem currentItem = this.SelectedItems[0];
            // Clear the original's selection and focus first, so the clone is the only selected
            // item once the original is gone.
            currentItem.Selected = false;
            currentItem.Focused = false;
            ListViewItem movingItem = (ListViewItem)currentItem.Clone();
            movingItem.Selected = true;
            movingItem.Focused = true;

            // Add a copy of the moved item
            this.Items.Insert(currentIndex + addValue, movingItem);
            // This index is counted before the removal, so for a downward move it is one past
            // where the clone finally lands.
            this.EnsureVisible(currentIndex + addValue);

            // Remove the selected item
            this.Items.Remove(currentItem);
        }

        /// <summary>
        /// Recomputes both entries each time the menu opens. This overrides whatever the
        /// UpDownEnabled setter left on them.
        /// </summary>
        private void ContextMenu_Popup(object sender, EventArgs e)
        {
            // Reset the context menu as a convenience
            if (_upDownEnabled && this.Items.Count > 1 && this.SelectedIndices.Count == 1)
            {
                _miMoveUp.Enabled = true;
                _miMoveDown.Enabled = true;

                // Items.Count > 1 here, so an item cannot be both first and last and at most one
                // entry is disabled.
                if (this.SelectedIndices[0] == 0)
                {
                    _miMoveUp.Enabled = false;
                }
                else if (this.SelectedIndices[0] == this.Items.Count - 1)
                {
                    _miMoveDown.Enabled = false;
                }
            }
            else
            {
                _miMoveUp.Enabled = false;
                _miMoveDown.Enabled = false;
            }
        }
        #region Dispose()

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
