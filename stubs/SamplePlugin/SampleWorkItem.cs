// Stand-in plug-in for other teams' plug-ins: the work item that shows the sample view.
using NORRATRA.Core;

namespace SamplePlugin
{
    public class SampleWorkItem : NORRATRAWorkItem
    {
        protected override void OnRunStarted()
        {
            base.OnRunStarted();
            SampleView view = this.Items.AddNew<SampleView>();
            this.Workspaces["layoutWorkspace"].Show(view);
        }
    }
}
