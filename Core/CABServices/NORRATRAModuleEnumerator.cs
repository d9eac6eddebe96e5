/*
 * Gives the composite UI module loader one module entry per plugin of the current user, wrapping
 * each plugin in a NORRATRADependentModuleInfo that exposes its assembly file name.
 */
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

        /// <summary>
        /// Takes the utilities that the user is read from; the public constructor passes the shared
        /// instance.
        /// </summary>
        internal NORRATRAModuleEnumerator(NORRATRAUtilities util)
        {
            this._util = util;
        }

        public IModuleInfo[] EnumerateModules()
        {
            List<IModuleInfo> modules = new List<IModuleInfo>();
            NORRATRAUser user = this._util.GetUser();
            // With no record for the current user, no modules are listed and an empty array is
            // returned.
            if (user != null)
            {
                foreach (NORRATRAPlugin plugin in user.getAllPlugins())
                    modules.Add(new NORRATRADependentModuleInfo(plugin));
            }
            return modules.ToArray();
        }
    }
}
