/*
 * Holds one user's part of the catalog and merges it for the rest of the program: the plugins of
 * every assigned application plus the private plugins, each plugin once by Id. Arrays are not
 * changed in place here. Adding an application or a property value builds a new array and swaps it
 * in, so a caller holding the old array still sees it unchanged.
 */
using System;
using System.Collections.Generic;

namespace NORRATRA.Core
{
    /// <summary>A user's record: applications, private plugins, property values, logons.</summary>
    public class NORRATRAUser : NORRATRAObject
    {
        private string _logonID;
        private NORRATRAApplication[] _applications;
        private NORRATRAPlugin[] _plugins;
        private NORRATRAPluginProperty[] _pluginProperties;
        /// <summary>
        /// Count of recorded logons, raised by NORRATRAUtilities.RecordNORRATRALogon before the
        /// record is saved.
        /// </summary>
        private int _logons;

        public string LogonID
        {
            get { return this._logonID; }
            set { this._logonID = value; }
        }

        public NORRATRAApplication[] Applications
        {
            get { return this._applications; }
            set { this._applications = value; }
        }

        /// <summary>Private plugins.</summary>
        public NORRATRAPlugin[] Plugins
        {
            get { return this._plugins; }
            set { this._plugins = value; }
        }

        public NORRATRAPluginProperty[] PluginProperties
        {
            get { return this._pluginProperties; }
            set { this._pluginProperties = value; }
        }

        public int Logons
        {
            get { return this._logons; }
            set { this._logons = value; }
        }

        /// <summary>Adds the application unless one with its Id is there.</summary>
        public void AddApplication(NORRATRAApplication a)
        {
            List<NORRATRAApplication> apps = new List<NORRATRAApplication>();
            if (this._applications != null)
            {
                foreach (NORRATRAApplication app in this._applications)
                {
                    // A match leaves the array as it was and drops the partly copied list. Ids are
                    // compared, so a different object with the same Id is not added.
                    if (app.Id == a.Id)
                    {
                        return;
                    }
                    apps.Add(app);
                }
            }
            apps.Add(a);
            this._applications = apps.ToArray();
        }

        /// <summary>The plugins of the user's applications and the private plugins, each once.</summary>
        internal List<NORRATRAPlugin> getAllPlugins()
        {
            List<NORRATRAPlugin> plugins = new List<NORRATRAPlugin>();
            if (this._applications != null)
            {
                foreach (NORRATRAApplication a in this._applications)
                {
                    // Order is application order, then each application's plugin order; a plugin
                    // already taken from an earlier application is skipped. Example: applications
                    // with plugin Ids 1,2 and 2,3, plus private plugins 3,4, give 1,2,3,4.
                    addOnce(plugins, a.Plugins);
                }
            }
            addOnce(plugins, this._plugins);
            return plugins;
        }

        /// <summary>
        /// Appends each plugin whose Id is not in the list yet; because the list grows as it goes,
        /// repeats inside more are also dropped. A null array adds nothing.
        /// </summary>
        private static void addOnce(List<NORRATRAPlugin> plugins, NORRATRAPlugin[] more)
        {
            if (more == null)
            {
                return;
            }
            foreach (NORRATRAPlugin p in more)
            {
                bool known = false;
                foreach (NORRATRAPlugin k in plugins)
                {
                    known = known || k.Id == p.Id;
                }
                if (!known)
                {
                    plugins.Add(p);
                }
            }
        }

        [Obsolete]
        public NORRATRAPluginProperty GetPluginProperty(int pluginId, string name)
        {
            if (this._pluginProperties != null)
            {
                foreach (NORRATRAPluginProperty pp in this._pluginProperties)
                {
                    // Entries missing their plugin or property are skipped; the first match is
                    // returned.
                    if (pp.Plugin != null && pp.Plugin.Id == pluginId && pp.Property != null && pp.Property.Name == name)
                    {
                        return pp;
                    }
                }
            }
            return null;
        }

        [Obsolete]
        public void AddPluginProperty(NORRATRAPluginProperty p)
        {
            List<NORRATRAPluginProperty> list = new List<NORRATRAPluginProperty>();
            if (this._pluginProperties != null)
            {
                list.AddRange(this._pluginProperties);
            }
            // Appended after any existing entries, even one with the same plugin and name;
            // GetPluginProperty returns the first match.
            list.Add(p);
            this._pluginProperties = list.ToArray();
        }
    }
}
