/*
 * Plain catalog records that XmlSerializer reads and writes, all sharing the integer Id of
 * NORRATRAObject. Objects that appear in several places of the catalog are tied together by that
 * Id, not by reference. Code that needs one shared instance replaces copies with the catalog's
 * object of the same Id.
 */
using System;
using System.Xml.Serialization;

namespace NORRATRA.Core
{
    /// <summary>Base of the catalog's records: the Id that matches them.</summary>
    public class NORRATRAObject
    {
        private int _id;

        /// <summary>
        /// Written as an XML attribute; the other public properties here are written as child
        /// elements by default.
        /// </summary>
        [XmlAttribute]
        public int Id
        {
            get { return this._id; }
            set { this._id = value; }
        }
    }

    /// <summary>A file the host serves from its files/ folder.</summary>
    public class NORRATRAFile : NORRATRAObject
    {
        private string _fileName;
        private string _version;

        public string FileName
        {
            get { return this._fileName; }
            set { this._fileName = value; }
        }

        public string Version
        {
            get { return this._version; }
            set { this._version = value; }
        }
    }

    /// <summary>A named value; Value holds BinaryFormatter bytes.</summary>
    public class NORRATRAProperty : NORRATRAObject
    {
        private string _name;
        private byte[] _value;

        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        /// <summary>
        /// XmlSerializer writes this array as base64 text in the catalog.
        /// </summary>
        public byte[] Value
        {
            get { return this._value; }
            set { this._value = value; }
        }
    }

    /// <summary>A user's value of a plugin's property.</summary>
    public class NORRATRAPluginProperty : NORRATRAObject
    {
        /// <summary>
        /// A full plugin object, but lookups compare only its Id.
        /// </summary>
        private NORRATRAPlugin _plugin;
        private NORRATRAProperty _property;

        public NORRATRAPlugin Plugin
        {
            get { return this._plugin; }
            set { this._plugin = value; }
        }

        public NORRATRAProperty Property
        {
            get { return this._property; }
            set { this._property = value; }
        }
    }

    /// <summary>A named set of plugins.</summary>
    public class NORRATRAApplication : NORRATRAObject
    {
        private string _name;
        /// <summary>
        /// Once the utilities load the catalog, these entries are replaced by the catalog's
        /// top-level plugin objects with the same Id; entries with no match stay as read.
        /// </summary>
        private NORRATRAPlugin[] _plugins;

        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        public NORRATRAPlugin[] Plugins
        {
            get { return this._plugins; }
            set { this._plugins = value; }
        }
    }

    /// <summary>An export format: an XSLT over the shell's export document.</summary>
    public class NORRATRAExportFormat : NORRATRAObject
    {
        private string _name;
        private string _fileExtension;
        /// <summary>
        /// Stylesheet text, compiled again by NORRATRAUtilities.transform on each export.
        /// </summary>
        private string _xslt;

        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        public string FileExtension
        {
            get { return this._fileExtension; }
            set { this._fileExtension = value; }
        }

        public string Xslt
        {
            get { return this._xslt; }
            set { this._xslt = value; }
        }
    }

    /// <summary>
    /// The member name is written into each log line by NORRATRAUtilities.log.
    /// </summary>
    public enum NORRATRALogType
    {
        INFO,
        ERROR
    }
}
