// Stand-in plug-in for other teams' plug-ins: a background job that Cancel stops.
using System.Threading;
using NORRATRA.Core;

namespace SamplePlugin
{
    public class SampleJob : ILSGJobCancelCallback
    {
        private volatile bool _canceled;
        private ILSGJobProgressMonitor _monitor;

        public ILSGJobProgressMonitor Monitor
        {
            get { return this._monitor; }
            set { this._monitor = value; }
        }

        public void Run()
        {
            this._canceled = true;
        }

        public void Work()
        {
            for (int i = 0; i < 60 && !this._canceled; i++)
            {
                Thread.Sleep(500);
            }
            this._monitor.Done();
        }
    }
}
