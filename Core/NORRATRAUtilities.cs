/*
 * Gives the program its view of the catalog XML file named in the application settings. A lazily
 * created singleton reads the file with one shared XmlSerializer and caches the catalog on first
 * use. It relinks applications and users to the catalog's plugin and application objects by Id, so
 * they share instances. The current user's record is found by matching the Windows user name
 * against each LogonID. saveUser writes records back by rereading and rewriting the whole file
 * under a lock. Download lists, XSLT exports and an append-only log beside the catalog are built
 * on the same data.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using Exceptions;

[assembly: InternalsVisibleTo("NORRATRA.Tests")]

namespace NORRATRA.Core
{
    /// <summary>The host's catalog file: what XmlSerializer reads and writes.</summary>
    public class NORRATRACatalog
    {
        private NORRATRAPlugin[] _plugins;
        private NORRATRAApplication[] _applications;
        private NORRATRAUser[] _users;
        private NORRATRAExportFormat[] _exportFormats;
        /// <summary>
        /// Holds the raw policies element, so it is read from and written back to the catalog
        /// alongside the typed data.
        /// </summary>
        private XmlElement _wsePolicyCache;

        public NORRATRAPlugin[] Plugins
        {
            get { return this._plugins; }
            set { this._plugins = value; }
        }

        /// <summary>Applications; their plugins are matched to Plugins by Id.</summary>
        public NORRATRAApplication[] Applications
        {
            get { return this._applications; }
            set { this._applications = value; }
        }

        public NORRATRAUser[] Users
        {
            get { return this._users; }
            set { this._users = value; }
        }

        public NORRATRAExportFormat[] ExportFormats
        {
            get { return this._exportFormats; }
            set { this._exportFormats = value; }
        }

        [XmlAnyElement("policies", Namespace = "http://schemas.microsoft.com/wse/2005/06/policy")]
        public XmlElement WSEPolicyCache
        {
            get { return this._wsePolicyCache; }
            set { this._wsePolicyCache = value; }
        }
    }

    /// <summary>Access to the NORRATRA host's catalog, the current user's record and the log.</summary>
    public class NORRATRAUtilities
    {
        /// <summary>
        /// Created on the first call of Instance and kept for the life of the application domain.
        /// </summary>
        private static NORRATRAUtilities _instance;
        private static readonly object _instanceLock = new object();
        /// <summary>
        /// One serializer shared by every read and save.
        /// </summary>
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(NORRATRACatalog));

        /// <summary>
        /// Guards the catalog file; both read and saveUser take it, and because the lock is
        /// reentrant, saveUser can call read while holding it.
        /// </summary>
        private readonly object _fileLock = new object();
        private readonly object _logLock = new object();
        private string _catalogFile;
        /// <summary>
        /// Filled by catalog on first use and never refreshed, so later edits to the file are not
        /// seen through it.
        /// </summary>
        private NORRATRACatalog _catalog;
        /// <summary>
        /// Cached record of the current user, set by GetUser or by saveUser for the current logon.
        /// </summary>
        private NORRATRAUser _user;

        internal NORRATRAUtilities(string catalogFile)
        {
            this._catalogFile = catalogFile;
        }

        public static NORRATRAUtilities Instance()
        {
            lock (_instanceLock)
            {
                if (_instance == null)
                {
                    // The setting is resolved against the application's base directory, so a
                    // relative name means a file next to the executable; a rooted path is used as
                    // it stands.
                    _instance = new NORRATRAUtilities(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["NORRATRACatalog"]));
                }
                return _instance;
            }
        }

        public bool ProfileCatalog
        {
            // Convert.ToBoolean treats a missing setting as false and throws FormatException for
            // text other than true or false, with case ignored.
            get { return Convert.ToBoolean(ConfigurationManager.AppSettings["ProfileCatalog"]); }
        }

        public bool Download
        {
            get { return Convert.ToBoolean(ConfigurationManager.AppSettings["Download"]); }
        }

        public string getNORRATRAHost()
        {
            return ConfigurationManager.AppSettings["NORRATRAHost"];
        }

        public string getCurrentUser()
        {
            // Matched against LogonID with case-sensitive equality, so the catalog must spell the
            // logon exactly as Environment.UserName returns it.
            return Environment.UserName;
        }

        /// <summary>The current user's record (one cached instance), null when there is none.</summary>
        public NORRATRAUser GetUser()
        {
            // A missing record is not cached, so each call rereads the catalog file until one
            // appears.
            if (this._user == null)
            {
                this._user = this.findUser(this.getCurrentUser());
            }
            return this._user;
        }

        /// <summary>Writes the user's record under logon into the catalog, keeping the others.</summary>
        public void saveUser(NORRATRAUser user, string logon)
        {
            lock (this._fileLock)
            {
                // Read fresh from disk rather than from the cached catalog, so changes made on
                // disk since the first load are kept.
                NORRATRACatalog c = this.read();
                List<NORRATRAUser> users = new List<NORRATRAUser>();
                bool replaced = false;
                if (c.Users != null)
                {
                    foreach (NORRATRAUser u in c.Users)
                    {
                        // Every record with this logon is replaced by the given one; with no
                        // match, the record is added at the end.
                        if (u.LogonID == logon)
                        {
                            users.Add(user);
                            replaced = true;
                        }
                        else
                        {
                            users.Add(u);
                        }
                    }
                }
                if (!replaced)
                {
                    users.Add(user);
                }
                c.Users = users.ToArray();
                // File.Create empties the existing file before the whole catalog, typed data and
                // policies, is written back.
                using (FileStream fs = File.Create(this._catalogFile))
                {
                    _serializer.Serialize(fs, c);
                }
            }
            // Only the current user's cached record follows the save; the cached catalog stays as
            // it was.
            if (logon == this.getCurrentUser())
            {
                this._user = user;
            }
        }

        /// <summary>Counts a logon in the current user's record; throws when there is no record.</summary>
        public void RecordNORRATRALogon()
        {
            NORRATRAUser user = this.GetUser();
            if (user == null)
            {
                throw new LoginException("No NORRATRA record for user " + this.getCurrentUser() + ".");
            }
            // The count is raised on the cached object, so GetUser sees it even if the save
            // throws.
            user.Logons++;
            this.saveUser(user, user.LogonID);
        }

        public NORRATRAApplication[] getApplications()
        {
            return this.catalog().Applications;
        }

        public NORRATRAPlugin[] getPlugins()
        {
            return this.catalog().Plugins;
        }

        /// <summary>The plugin whose assembly file is the type's assembly, else null.</summary>
        public NORRATRAPlugin getPluginFromType(Type t)
        {
            // Only the file name of the loaded assembly is compared, ignoring case, so the folder
            // it was loaded from does not matter; the first catalog plugin with that file name
            // wins.
            string fileName = Path.GetFileName(t.Assembly.Location);
            NORRATRAPlugin[] plugins = this.catalog().Plugins;
            if (plugins != null)
            {
                foreach (NORRATRAPlugin p in plugins)
                {
                    if (p.AssemblyFile != null && string.Equals(p.AssemblyFile.FileName, fileName, StringComparison.OrdinalIgnoreCase))
                    {
                        return p;
                    }
                }
            }
            return null;
        }

        /// <summary>Files of the plugins of the user's applications and private plugins, each once.</summary>
        public NORRATRAFile[] getFilesToDownload(string logon)
        {
            NORRATRAUser user = this.findUser(logon);
            // An unknown logon yields an empty array, not an error.
            List<NORRATRAPlugin> plugins = user == null ? new List<NORRATRAPlugin>() : user.getAllPlugins();
            List<NORRATRAFile> files = new List<NORRATRAFile>();
            List<int> ids = new List<int>();
            foreach (NORRATRAPlugin p in plugins)
            {
                foreach (NORRATRAFile f in p.getFilesToDownload())
                {
                    // Files shared by several plugins are listed once, by Id. Example: plugin A
                    // with assembly 10 and file 11, then plugin B with assembly 12 and file 11,
                    // give 10, 11, 12.
                    if (!ids.Contains(f.Id))
                    {
                        ids.Add(f.Id);
                        files.Add(f);
                    }
                }
            }
            return files.ToArray();
        }

        /// <summary>file: URL of the file in the files/ folder beside the catalog, null if unknown.</summary>
        public string getFileDownloadURL(int fileId)
        {
            NORRATRAPlugin[] plugins = this.catalog().Plugins;
            if (plugins != null)
            {
                foreach (NORRATRAPlugin p in plugins)
                {
                    foreach (NORRATRAFile f in p.getFilesToDownload())
                    {
                        if (f.Id == fileId)
                        {
                            // Points into the files folder beside the catalog file; Uri turns the
                            // absolute path into a file URL with characters such as spaces
                            // escaped. The first file with this Id in catalog order is used.
                            return new Uri(Path.Combine(Path.Combine(this.folder(), "files"), f.FileName)).AbsoluteUri;
                        }
                    }
                }
            }
            return null;
        }

        public XmlNode getWSEPolicyCache()
        {
            return this.catalog().WSEPolicyCache;
        }

        public NORRATRAExportFormat[] getExportFormats()
        {
            return this.catalog().ExportFormats;
        }

        /// <summary>Runs the format's XSLT over doc; parameters plugins and views are comma-joined names.</summary>
        public byte[] transform(XmlDocument doc, List<NORRATRAPlugin> plugins, List<string> smartParts, NORRATRAExportFormat format)
        {
            List<string> names = new List<string>();
            foreach (NORRATRAPlugin p in plugins)
            {
                names.Add(p.Name);
            }
            XsltArgumentList args = new XsltArgumentList();
            // Both parameters have no namespace; names are joined with commas and no spaces, and
            // an empty list gives an empty string.
            args.AddParam("plugins", string.Empty, string.Join(",", names.ToArray()));
            args.AddParam("views", string.Empty, string.Join(",", smartParts.ToArray()));

            // The stylesheet is parsed and compiled on every call; nothing is cached between
            // exports.
            XslCompiledTransform xslt = new XslCompiledTransform();
            using (XmlReader reader = XmlReader.Create(new StringReader(format.Xslt)))
            {
                xslt.Load(reader);
            }
            MemoryStream output = new MemoryStream();
            // The output encoding and method come from the stylesheet's xsl:output settings.
            xslt.Transform(doc, args, output);
            return output.ToArray();
        }

        /// <summary>Appends a line to NORRATRA.log beside the catalog; async writes in the background.</summary>
        public void log(string source, string message, NORRATRALogType type, bool async)
        {
            // The timestamp is local time taken at the call, so background writes may reach the
            // file in a different order than their timestamps.
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + type + " " + source + ": " + message + Environment.NewLine;
            if (async)
            {
                // Queued on the thread pool; the caller returns before the line is written.
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.writeLog), line);
            }
            else
            {
                this.writeLog(line);
            }
        }

        private void writeLog(object line)
        {
            // One writer at a time within this instance, so lines are not interleaved.
            lock (this._logLock)
            {
                File.AppendAllText(Path.Combine(this.folder(), "NORRATRA.log"), (string)line);
            }
        }

        private string folder()
        {
            // The full path is taken first, so a relative catalog name still yields its folder.
            return Path.GetDirectoryName(Path.GetFullPath(this._catalogFile));
        }

        private NORRATRACatalog read()
        {
            lock (this._fileLock)
            {
                // Each call opens and deserializes the file again; the file lock keeps this from
                // overlapping a save by this instance.
                using (FileStream fs = File.OpenRead(this._catalogFile))
                {
                    return (NORRATRACatalog)_serializer.Deserialize(fs);
                }
            }
        }

        // The catalog read once; applications' plugins are the catalog's plugins of the same Id.
        private NORRATRACatalog catalog()
        {
            if (this._catalog == null)
            {
                NORRATRACatalog c = this.read();
                if (c.Applications != null)
                {
                    foreach (NORRATRAApplication a in c.Applications)
                    {
                        // Swaps each application's plugin copies for the catalog's own plugin
                        // objects of the same Id, so relinked users end up at the same instances.
                        a.Plugins = match<NORRATRAPlugin>(a.Plugins, c.Plugins);
                    }
                }
                this._catalog = c;
            }
            return this._catalog;
        }

        // The logon's record read from the file, its applications and plugins taken from the catalog by Id.
        private NORRATRAUser findUser(string logon)
        {
            NORRATRACatalog c = this.read();
            if (c.Users != null)
            {
                foreach (NORRATRAUser u in c.Users)
                {
                    if (u.LogonID == logon)
                    {
                        // The user's copies are swapped for the cached catalog's objects, so the
                        // returned applications already carry the relinked plugin lists.
                        u.Applications = match<NORRATRAApplication>(u.Applications, this.catalog().Applications);
                        u.Plugins = match<NORRATRAPlugin>(u.Plugins, this.catalog().Plugins);
                        return u;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Changes items in place and returns the same array. Each entry is replaced by the first
        /// known object with its Id, and entries without a match stay; a null on either side
        /// returns items unchanged. Example: items with Ids 5 and 9 against known Ids 5 and 7 give
        /// known's 5 and the original 9.
        /// </summary>
        private static T[] match<T>(T[] items, T[] known) where T : NORRATRAObject
        {
            if (items == null || known == null)
            {
                return items;
            }
            for (int i = 0; i < items.Length; i++)
            {
                foreach (T k in known)
                {
                    if (k.Id == items[i].Id)
                    {
                        items[i] = k;
                        break;
                    }
                }
            }
            return items;
        }
    }
}
