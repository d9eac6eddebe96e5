// Stand-in plug-in for other teams' plug-ins: the module entry that adds the sample work item.
using System.Reflection;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.ObjectBuilder;

[assembly: AssemblyVersion("1.0.0.0")]

namespace SamplePlugin
{
    public class SampleModuleInit : ModuleInit
    {
        private WorkItem _workItem;

        [InjectionConstructor]
        public SampleModuleInit(WorkItem workItem)
        {
            this._workItem = workItem;
        }

        public override void Load()
        {
            this._workItem.WorkItems.AddNew<SampleWorkItem>().Run();
        }
    }
}
