/*
 * Describes one catalog plugin and answers two questions about it. The first is which value a
 * named property has for a user, checking the user's own values before the plugin defaults. The
 * second is which files must be fetched for the plugin, with its assembly first.
 */
using System;
using System.Collections.Generic;

namespace NORRATRA.Core
{
    /// <summary>A plug-in: its assembly, other files and default property values.</summary>
    public class NORRATRAPlugin : NORRATRAObject
    {
        private string _name;
        private string _description;
        private bool _multipleInstance;
        private NORRATRAFile _assemblyFile;
        private NORRATRAFile[] _files;
        private NORRATRAProperty[] _properties;

        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        /// <summary>Help text.</summary>
        public string Description
        {
            get { return this._description; }
            set { this._description = value; }
        }

        public bool MultipleInstance
        {
            get { return this._multipleInstance; }
            set { this._multipleInstance = value; }
        }

        public NORRATRAFile AssemblyFile
        {
            get { return this._assemblyFile; }
            set { this._assemblyFile = value; }
        }

        public NORRATRAFile[] Files
        {
            get { return this._files; }
            set { this._files = value; }
        }

        /// <summary>Default property values.</summary>
        public NORRATRAProperty[] Properties
        {
            get { return this._properties; }
            set { this._properties = value; }
        }

        /// <summary>The user's value if overridable and present, else the default, else null.</summary>
        [Obsolete]
        public NORRATRAProperty GetProperty(string name, NORRATRAUser user, bool userOverridable)
        {
            // A user value is checked only when the caller allows overriding and passes a user;
            // the first user entry with this plugin's Id and the name wins.
            if (userOverridable && user != null)
            {
                NORRATRAPluginProperty pp = user.GetPluginProperty(this.Id, name);
                if (pp != null)
                {
                    return pp.Property;
                }
            }
            if (this._properties != null)
            {
                foreach (NORRATRAProperty p in this._properties)
                {
                    // Case-sensitive ordinal match; with duplicate names, the first default in the
                    // array is returned.
                    if (p.Name == name)
                    {
                        return p;
                    }
                }
            }
            return null;
        }

        /// <summary>The assembly file and the other files.</summary>
        public List<NORRATRAFile> getFilesToDownload()
        {
            // Example: an assembly file with Id 10 and Files with Ids 11 and 10 give 10, 11, 10;
            // duplicates are kept here and removed by Id in NORRATRAUtilities.getFilesToDownload.
            List<NORRATRAFile> files = new List<NORRATRAFile>();
            if (this._assemblyFile != null)
            {
                files.Add(this._assemblyFile);
            }
            if (this._files != null)
            {
                files.AddRange(this._files);
            }
            return files;
        }
    }
}
