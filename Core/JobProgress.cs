/*
 * Declares the job progress contract: a service that starts jobs and reports whether any are
 * running, a per-job monitor, a cancel callback, and the event argument that carries the running
 * status.
 */
using System;

namespace NORRATRA.Core
{
    public interface ILSGJobProgressManagerService
    {
        event EventHandler<NORRATRAJobProgressActiveStatusEventArgs> ActiveStatusChanged;

        ILSGJobProgressMonitor[] ActiveMonitors(object smartPart);

        void ShowJobProgressView();

        ILSGJobProgressMonitor StartJob(object smartPart, string description, ILSGJobCancelCallback cancelCallback);
    }

    public interface ILSGJobProgressMonitor
    {
        string Description { get; }

        bool IsDone { get; }

        bool Canceled { get; set; }

        ILSGJobCancelCallback JobCancelCallback { get; }

        void Done();
    }

    public interface ILSGJobCancelCallback
    {
        void Run();
    }

    public class NORRATRAJobProgressActiveStatusEventArgs : EventArgs
    {
        private bool _activeStatus;

        public NORRATRAJobProgressActiveStatusEventArgs(bool activeStatus)
        {
            this._activeStatus = activeStatus;
        }

        /// <summary>
        /// True when the service has just gone from no jobs to at least one, false when the last
        /// job has finished.
        /// </summary>
        public bool ActiveStatus
        {
            get { return this._activeStatus; }
        }
    }
}
