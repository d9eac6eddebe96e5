/*
 * Adapts a catalog plugin to the module-info form the composite UI loader reads, handing over only
 * the plugin's assembly file name.
 */
using Microsoft.Practices.CompositeUI.Configuration;

namespace NORRATRA.Core
{
    public class NORRATRADependentModuleInfo : IModuleInfo
    {
        private NORRATRAPlugin _plugin;

        public NORRATRADependentModuleInfo(NORRATRAPlugin plugin)
        {
            this._plugin = plugin;
        }

        public NORRATRAPlugin Plugin
        {
            get { return this._plugin; }
        }

        public string AssemblyFile
        {
            // A file name, not a path; the plugin and its AssemblyFile must be set, or this
            // throws.
            get { return this._plugin.AssemblyFile.FileName; }
        }
    }
}
