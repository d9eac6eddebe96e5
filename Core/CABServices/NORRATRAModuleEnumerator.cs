using System.Collections.Generic;
using Microsoft.Practices.CompositeUI.Configuration;
using Microsoft.Practices.CompositeUI.Services;

namespace NORRATRA.Core.CABServices
{
    /// <summary>The modules are the plugins of the current user's applications and the user's own plugins.</summary>
    public class NORRATRAModuleEnumerator : IModuleEnumerator
    {
        private NORRATRAUtilities _util;

        public NORRATRAModuleEnumerator() : this(NORRATRAUtilities.Instance())
        {
        }

        internal NORRATRAModuleEnumerator(NORRATRAUtilities util)
        {
            this._util = util;
        }

        public IModuleInfo[] EnumerateModules()
        {
            List<IModuleInfo> modules = new List<IModuleInfo>();
            List<int> ids = new List<int>();
            NORRATRAUser user = this._util.GetUser();

            if (user == null)
                return modules.ToArray();

            if (user.Applications != null)
            {
                foreach (NORRATRAApplication application in user.Applications)
                    this.AddPlugins(application.Plugins, ids, modules);
            }

            this.AddPlugins(user.Plugins, ids, modules);

            return modules.ToArray();
        }

        private void AddPlugins(NORRATRAPlugin[] plugins, List<int> ids, List<IModuleInfo> modules)
        {
            if (plugins == null)
                return;

            foreach (NORRATRAPlugin plugin in plugins)
            {
                if (ids.Contains(plugin.Id))
                    continue;

                ids.Add(plugin.Id);
                modules.Add(new NORRATRADependentModuleInfo(plugin));
            }
        }
    }
}
