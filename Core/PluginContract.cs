/*
 * Declares the contracts that plugin views and the shell share: ILSGExportable for views that give
 * a description and export XML, and ILSGConfigurationGUI for configuration views. It also holds a
 * property-marking attribute, event-argument carriers for log messages, smart-part right-clicks
 * and a string-keyed payload, and two UI extension site names. NORRATRAExportDialog labels each
 * exportable view with its Description. NORRATRAOptionsDialog shows configuration views by casting
 * them to Control. UIElementBuilder fires menu topics with an empty DictionaryEventArgs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace NORRATRA.Core
{
    public interface ILSGExportable
    {
        /// <summary>
        /// Shown by NORRATRAExportDialog after the plugin name, as "PluginName - Description".
        /// </summary>
        string Description { get; }

        XmlDocument Export();
    }

    /// <summary>
    /// NORRATRAOptionsDialog casts each implementation to Control before docking it, so an
    /// implementor shown there must derive from Control or that cast throws.
    /// </summary>
    public interface ILSGConfigurationGUI
    {
        void Init(bool readOnly);
    }

    /// <summary>Marks a property that is saved per user and set on the views.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NORRATRAConfigurablePropertyAttribute : Attribute
    {
        private bool _userOverridable;

        /// <summary>
        /// Defaults to false when the attribute is written without naming this property.
        /// </summary>
        public bool UserOverridable
        {
            get { return this._userOverridable; }
            set { this._userOverridable = value; }
        }
    }

    public class LoggingEventArgs : EventArgs
    {
        private string _assemblyName;
        private string _message;
        private NORRATRALogType _logType;

        public string AssemblyName
        {
            get { return this._assemblyName; }
            set { this._assemblyName = value; }
        }

        public string Message
        {
            get { return this._message; }
            set { this._message = value; }
        }

        public NORRATRALogType LogType
        {
            get { return this._logType; }
            set { this._logType = value; }
        }
    }

    public class SmartPartRightClickedEventArgs : EventArgs
    {
        private Control _smartPart;
        private Point _position;

        public Control SmartPart
        {
            get { return this._smartPart; }
            set { this._smartPart = value; }
        }

        public Point Position
        {
            get { return this._position; }
            set { this._position = value; }
        }
    }

    public class DictionaryEventArgs : EventArgs
    {
        /// <summary>
        /// Created with the object, so Data is never null; there is no setter, so callers add
        /// entries to this instance in place.
        /// </summary>
        private Dictionary<string, object> _data = new Dictionary<string, object>();

        public Dictionary<string, object> Data
        {
            get { return this._data; }
        }
    }

    /// <summary>Names of the shell's UI extension sites.</summary>
    public static class UIExtensionConstants
    {
        /// <summary>
        /// These strings are the keys that a UIExtensionSites lookup must match exactly, including
        /// case.
        /// </summary>
        public const string APPLICATIONS = "Applications";
        public const string APPLICATIONSDROPDOWN = "ApplicationsDropDown";
    }
}
