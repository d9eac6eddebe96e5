/*
 * Extends the composite UI WorkItem with activation counting and a way to show or hide all of its
 * views at once. Showing or hiding walks from each view up to the workspace that hosts it and asks
 * that workspace to do it.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.SmartParts;

namespace NORRATRA.Core
{
    /// <summary>Base of the plug-ins' work items.</summary>
    public class NORRATRAWorkItem : WorkItem
    {
        private bool _closed;
        private bool _frozen;
        /// <summary>
        /// Counted once when Run starts and once for each Show; Hide leaves it alone.
        /// </summary>
        private int _numActivations;

        /// <summary>
        /// A plain flag; nothing in this class reads it.
        /// </summary>
        public bool Closed
        {
            get { return this._closed; }
            set { this._closed = value; }
        }

        public bool Frozen
        {
            get { return this._frozen; }
            set { this._frozen = value; }
        }

        public int NumActivations
        {
            get { return this._numActivations; }
        }

        public void Show()
        {
            this._numActivations++;
            this.ShowViews(true);
        }

        public void Hide()
        {
            this.ShowViews(false);
        }

        /// <summary>Runs a new instance of this work item beside this one.</summary>
        public void ShowAnother()
        {
            // Creates an item of the same runtime type under this item's parent and runs it; the
            // item must have a parent.
            this.Parent.WorkItems.AddNew(this.GetType()).Run();
        }

        protected override void OnRunStarted()
        {
            this._numActivations++;
            base.OnRunStarted();
        }

        private void ShowViews(bool show)
        {
            foreach (KeyValuePair<string, object> kvp in this.SmartParts)
            {
                // Each smart part must be a Control. Its nearest ancestor that is a workspace does
                // the showing or hiding, and a view placed in no workspace is skipped.
                Control parent = ((Control)kvp.Value).Parent;

                while (parent != null && !(parent is IWorkspace))
                    parent = parent.Parent;

                if (parent == null)
                    continue;

                if (show)
                    ((IWorkspace)parent).Show(kvp.Value);
                else
                    ((IWorkspace)parent).Hide(kvp.Value);
            }
        }
    }
}
