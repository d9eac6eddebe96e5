/*
 * Tracks running background jobs and tells listeners when the set of jobs goes from empty to
 * non-empty or back. StartJob wraps each job in a monitor and adds it to a shared list. The
 * monitor's Done hands it back through JobDone, which removes it. Both paths then call
 * StatusMayHaveChanged. On the constructing thread that raises ActiveStatusChanged at once; on any
 * other thread it posts the check to the captured synchronization context. The event fires only on
 * a transition, so listeners see true and false in turn.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace NORRATRA.Core.CABServices
{
    /// <summary>Keeps the running jobs; ActiveStatusChanged is raised on the thread that built the service.</summary>
    public class NORRATRAJobProgressManagerService : ILSGJobProgressManagerService
    {
        /// <summary>
        /// Jobs not yet done; every read or write of it happens under a lock on the list itself.
        /// </summary>
        private List<NORRATRAJobProgressMonitor> _monitors = new List<NORRATRAJobProgressMonitor>();
        /// <summary>
        /// The last status announced through ActiveStatusChanged; it starts false, so the first job
        /// started raises true.
        /// </summary>
        private bool _active;
        private SynchronizationContext _context;
        private int _threadId;

        public NORRATRAJobProgressManagerService()
        {
            // Captures the creating thread's context so checks from worker threads can be sent
            // back to it; without a current context, a new WindowsFormsSynchronizationContext is
            // made on this thread.
            this._context = SynchronizationContext.Current;
            if (this._context == null)
                this._context = new WindowsFormsSynchronizationContext();
            // Compared in StatusMayHaveChanged to choose between raising directly and posting.
            this._threadId = Thread.CurrentThread.ManagedThreadId;
        }

        public event EventHandler<NORRATRAJobProgressActiveStatusEventArgs> ActiveStatusChanged;

        public ILSGJobProgressMonitor StartJob(object smartPart, string description, ILSGJobCancelCallback cancelCallback)
        {
            NORRATRAJobProgressMonitor monitor = new NORRATRAJobProgressMonitor(this, smartPart, description, cancelCallback);

            lock (this._monitors)
                this._monitors.Add(monitor);

            this.StatusMayHaveChanged();
            return monitor;
        }

        public ILSGJobProgressMonitor[] ActiveMonitors(object smartPart)
        {
            List<ILSGJobProgressMonitor> active = new List<ILSGJobProgressMonitor>();

            lock (this._monitors)
            {
                foreach (NORRATRAJobProgressMonitor monitor in this._monitors)
                {
                    // Reference equality on the smart part object; a null smart part matches jobs
                    // started with null.
                    if (monitor.SmartPart == smartPart)
                        active.Add(monitor);
                }
            }

            // A snapshot copy, so callers can enumerate it while jobs start or finish.
            return active.ToArray();
        }

        public void ShowJobProgressView()
        {
            // Opens a new non-modal window on each call, listing the descriptions as they are now;
            // the list does not update afterwards.
            Form view = new Form();
            ListBox jobs = new ListBox();
            jobs.Dock = DockStyle.Fill;
            view.Text = "Running jobs";
            view.Controls.Add(jobs);

            lock (this._monitors)
            {
                foreach (NORRATRAJobProgressMonitor monitor in this._monitors)
                    jobs.Items.Add(monitor.Description);
            }

            view.Show();
        }

        internal void JobDone(NORRATRAJobProgressMonitor monitor)
        {
            lock (this._monitors)
                this._monitors.Remove(monitor);

            this.StatusMayHaveChanged();
        }

        private void StatusMayHaveChanged()
        {
            // On the owning thread the check runs at once; elsewhere it is queued, and the job
            // count is read when the callback runs, not when it was queued.
            if (Thread.CurrentThread.ManagedThreadId == this._threadId)
                this.RaiseActiveStatusChanged(null);
            else
                this._context.Post(new SendOrPostCallback(this.RaiseActiveStatusChanged), null);
        }

        private void RaiseActiveStatusChanged(object state)
        {
            lock (this._monitors)
            {
                // Nothing is reported unless the announced status differs from whether any job
                // remains. Example: two jobs start, giving one event with true and none for the
                // second; the first finishing raises nothing, and the second raises false. A
                // posted check that runs after both a start and its Done sees zero jobs and raises
                // nothing.
                if (this._active == (this._monitors.Count > 0))
                    return;

                this._active = !this._active;
            }

            // Raised after the lock is released, so other threads adding or removing jobs are not
            // held up by the handlers.
            if (this.ActiveStatusChanged != null)
                this.ActiveStatusChanged(this, new NORRATRAJobProgressActiveStatusEventArgs(this._active));
        }
    }

    /// <summary>
    /// Per-job handle returned by StartJob; it keeps its service so Done can remove it from the
    /// running list.
    /// </summary>
    internal class NORRATRAJobProgressMonitor : ILSGJobProgressMonitor
    {
        private NORRATRAJobProgressManagerService _service;
        private object _smartPart;
        private string _description;
        private ILSGJobCancelCallback _jobCancelCallback;
        private bool _isDone;
        private bool _canceled;

        public NORRATRAJobProgressMonitor(NORRATRAJobProgressManagerService service, object smartPart, string description, ILSGJobCancelCallback cancelCallback)
        {
            this._service = service;
            this._smartPart = smartPart;
            this._description = description;
            this._jobCancelCallback = cancelCallback;
        }

        public object SmartPart
        {
            get { return this._smartPart; }
        }

        public string Description
        {
            get { return this._description; }
        }

        public bool IsDone
        {
            get { return this._isDone; }
        }

        /// <summary>
        /// A plain flag: setting it neither runs JobCancelCallback nor removes the job; only Done
        /// removes it.
        /// </summary>
        public bool Canceled
        {
            get { return this._canceled; }
            set { this._canceled = value; }
        }

        public ILSGJobCancelCallback JobCancelCallback
        {
            get { return this._jobCancelCallback; }
        }

        public void Done()
        {
            // Marked done before removal, so IsDone is already true when ActiveStatusChanged can
            // report it. A second Done finds nothing to remove and leaves the status unchanged.
            this._isDone = true;
            this._service.JobDone(this);
        }
    }
}
