/*
 * Main shell window of the CompositeUI application. It hosts plugin work items and smart parts in
 * a deck workspace, builds the File, Applications, Tools and Help menus, and shows a status strip
 * with the user, the host and a job indicator that blinks while jobs run. Every control added to
 * the form is hooked recursively, so a click or right-click records the smart part, the work item
 * that owns it and its plugin; the context menu, help, pause and cancel commands then act on that
 * record. Most lookups walk the shell work item tree recursively and skip closed children. Plugin
 * settings move between live objects and the user record as binary-serialized bytes: the Options
 * dialog writes them, and closing the form saves them again.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Configuration;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.Services;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.WinForms;
using Microsoft.Practices.ObjectBuilder;
using NORRATRA.Core;


namespace NORRATRA.Shell
{
    public class DiscoveryShellForm : Form
    {
        /// <summary>
        /// Query-string key whose value names the event topic that fireQueryStringEvent fires; an
        /// empty or missing value fires nothing.
        /// </summary>
        public const string EVENTTOPIC_TOPIC = "EventTopic.Topic";
        /// <summary>
        /// Prefix for query-string keys that set a property of the typed event argument. The
        /// property name is appended to it, and array properties take their values separated by
        /// '|'.
        /// </summary>
        public const string EVENTTOPIC_TOPIC_ARG_PROPERTY = "EventTopic.Topic.ArgProperty.";
        /// <summary>
        /// Query-string key holding the event argument type name. It is passed to Type.GetType, so
        /// a type outside the calling assembly and mscorlib needs an assembly-qualified name.
        /// </summary>
        public const string EVENTTOPIC_TOPIC_ARG_TYPE = "EventTopic.Topic.ArgType";
        /// <summary>
        /// Prefix for keys copied into a DictionaryEventArgs when no argument type is given. The
        /// rest of the key becomes the dictionary key.
        /// </summary>
        public const string EVENTTOPIC_TOPIC_DICTIONARYEVENTARG = "EventTopic.Topic.DictionaryEventArg.";
        /// <summary>
        /// Namespace URI given to the norratra-root and norratra-plugin elements that OnFileExport
        /// builds.
        /// </summary>
        public const string NORRATRA_NAMESPACE_URN = "urn:life-science-grid/norratra";

        private About _aboutFrm;
        /// <summary>
        /// The three clicked fields describe the smart part that was last clicked or right-clicked.
        /// Only the ClickedSmartPart setter fills them together, and they keep their values until
        /// the next click.
        /// </summary>
        private NORRATRAPlugin _clickedPlugin;
        private UserControl _clickedSmartPart;
        private WorkItem _clickedWorkItem;
        private NORRATRAUtilities _util = NORRATRAUtilities.Instance();
        private NORRATRAApplication _currentApplication;
        /// <summary>
        /// Index into _jobImageList: 0 is the unlit bulb and 1 the lit one. The job timer toggles
        /// between them.
        /// </summary>
        private int _currentJobImage = 0;
        private NORRATRAExportDialog _exportDialog;
        private NORRATRAHelpDialog _hlpHelp = null;
        private ImageList _jobImageList;
        private System.Windows.Forms.Timer _jobTimer;
        private MenuItem _miCancel;
        private MenuItem _miHelp;
        private MenuItem _miPause;
        private MenuItem _miShowAnother;
        private ManagePlugins _mngPlugins;
        /// <summary>
        /// Latest splash text. updateSplash writes it, and the splash thread's timer copies it onto
        /// the splash form.
        /// </summary>
        private string _msg;
        private NORRATRAOptionsDialog _optionsDialog = null;
        private ContextMenu _smartPartContextMenu;
        private Splash _splash;
        /// <summary>
        /// Shell work item supplied by injection. It is null if only the parameterless constructor
        /// ran, and nearly every member reads it.
        /// </summary>
        private WorkItem workItem;
        private IWorkItemTypeCatalogService workItemTypeCatalog;

        private IContainer components = null;
        private ToolStripContainer toolStripContainer1;
        internal StatusStrip mainStatusStrip;
        internal ToolStripStatusLabel tsslblUserID;
        internal ToolStripStatusLabel tsslblHost;
        private ToolStripStatusLabel tsslblPadding;
        private ToolStripStatusLabel tsslblJobs;
        internal MenuStrip mainMenuStrip;
        internal ToolStripMenuItem File;
        private ToolStripMenuItem tsmiApplicationsPlugins;
        private ToolStripMenuItem tsmiExport;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem tsmiExit;
        internal ToolStripMenuItem tsmiApplications;
        private ToolStripMenuItem toolsToolStripMenuItem;
        private ToolStripMenuItem tsmiOptions;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem tsmiNORRATRAHelp;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem tsmiHelpAbout;
        internal DeckWorkspace layoutWorkspace;


#pragma warning disable 612
        /// <summary>
        /// Builds the designer controls and the About form. The injection constructor chains here
        /// first.
        /// </summary>
        public DiscoveryShellForm()
        {
            this.InitializeComponent();

            _aboutFrm = new About();
        }

        /// <summary>
        /// Constructor used by ObjectBuilder. It chains to the parameterless constructor, so
        /// tsslblJobs exists before JobProgressInit sets its image.
        /// </summary>
        [InjectionConstructor]
        public DiscoveryShellForm(
            WorkItem workItem,
            IWorkItemTypeCatalogService workItemTypeCatalog
            ) : this()
        {
            this.workItem = workItem;
            this.workItemTypeCatalog = workItemTypeCatalog;

            // Must follow the field assignments above, because JobProgressInit fetches the job
            // progress service from workItem.
            this.JobProgressInit();

            // Items of the right-click menu. OnSmartPartRightClicked refreshes their visibility
            // and check state before each show.
            this._miHelp = new MenuItem("Help", new EventHandler(this.tsmiPluginHelp_Click));
            this._miShowAnother = new MenuItem("Show Another", new EventHandler(this.tsmiShowAnother_Click));
            this._miPause = new MenuItem("Pause", new EventHandler(this.tsmiPause_Click));
            this._miCancel = new MenuItem("Cancel", new EventHandler(this.tsmiCancel_Click));
            this._smartPartContextMenu = new ContextMenu(new MenuItem[] { _miHelp, _miShowAnother, _miPause, _miCancel });
        }
#pragma warning restore 612

        #region Public Properties

        public NORRATRAPlugin ClickedPlugin
        {
            get
            {
                return _clickedPlugin;
            }
            set
            {
                _clickedPlugin = value;
            }
        }

        public UserControl ClickedSmartPart
        {
            get
            {
                return _clickedSmartPart;
            }
            // Setting a smart part also resolves the open work item that holds it (null if none
            // does) and the plugin for its runtime type. A null value cannot be set, because the
            // setter reads its type.
            set
            {
                _clickedSmartPart = value;

                //now find the workitem this smart part belongs to.
                ClickedWorkItem = GetWorkItem(_clickedSmartPart, this.workItem);

                //look up the plugin from the smart parts type.
                ClickedPlugin = _util.getPluginFromType(_clickedSmartPart.GetType());
            }
        }

        public WorkItem ClickedWorkItem
        {
            get
            {
                return _clickedWorkItem;
            }
            set
            {
                _clickedWorkItem = value;
            }
        }

        public NORRATRAApplication CurrentApplication
        {
            get
            {
                return _currentApplication;
            }
            set
            {
                _currentApplication = value;
            }
        }

        /// <summary>
        /// Built fresh on each read from every smart part in the open work item tree that
        /// implements ILSGExportable, each paired with the plugin for its type. Because
        /// Dictionary.Add is used, one smart part instance may appear only once.
        /// </summary>
        public Dictionary<ILSGExportable, NORRATRAPlugin> ExportableSmartParts
        {
            get
            {
                List<object> smartParts = this.getAllSmartParts(this.workItem);
                Dictionary<ILSGExportable, NORRATRAPlugin> exportable = new Dictionary<ILSGExportable, NORRATRAPlugin>();

                foreach (object smartPart in smartParts)
                {
                    if (smartPart is ILSGExportable)
                        exportable.Add((ILSGExportable)smartPart, _util.getPluginFromType(smartPart.GetType()));
                }

                return exportable;
            }
        }

        /// <summary>
        /// Returns all plugins that implement the ILSGExportable interface
        /// with one instance of the ILSGExportable
        /// </summary>
        public Dictionary<NORRATRAPlugin, ILSGExportable> PluginsThatSupportExport
        {
            // Only the direct children of the root work item are examined, and closed ones are
            // skipped. Each child must be a NORRATRAWorkItem, or the cast throws.
            get
            {
                Dictionary<NORRATRAPlugin, ILSGExportable> plugins = new Dictionary<NORRATRAPlugin, ILSGExportable>();

                foreach (KeyValuePair<string, WorkItem> kvp in this.workItem.RootWorkItem.WorkItems)
                {
                    if (((NORRATRAWorkItem)kvp.Value).Closed)
                        continue;

                    WorkItem wiChild = kvp.Value;

                    // The interface is looked up by full name on the child work item's own type,
                    // not on its smart parts.
                    if (wiChild.GetType().GetInterface(typeof(ILSGExportable).FullName) != null)
                    {
                        NORRATRAPlugin plugin = _util.getPluginFromType(wiChild.GetType());

                        if (plugin == null)
                            continue;

                        // Add throws if two open children resolve to the same plugin.
                        plugins.Add(plugin, (ILSGExportable)wiChild);
                    }
                }

                return plugins;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Fills the status labels and registers the Applications menu and its drop-down as UI
        /// extension sites before UIElementBuilder loads configured elements into them. It then
        /// adds one checkable item per application of the current user, with the application object
        /// in Tag.
        /// </summary>
        public void ConfigureUI(NORRATRAApplication selectedApp)
        {
            this.tsslblUserID.Text = _util.getCurrentUser();
            this.tsslblHost.Text = _util.getNORRATRAHost();

            ToolStripMenuItem applicationsMenuItem = MainMenuStrip.Items["tsmiApplications"] as ToolStripMenuItem;

            this.workItem.UIExtensionSites.RegisterSite(UIExtensionConstants.APPLICATIONS, applicationsMenuItem);
            this.workItem.UIExtensionSites.RegisterSite(UIExtensionConstants.APPLICATIONSDROPDOWN, applicationsMenuItem.DropDownItems);

            UIElementBuilder.LoadFromConfig(this.workItem);

            NORRATRAUser lu = _util.GetUser();

            // A user with no applications gets an empty Applications drop-down.
            if ((lu.Applications != null) && (lu.Applications.Length > 0))
            {
                foreach (NORRATRAApplication a in lu.Applications)
                {
                    ToolStripMenuItem tsmi = new ToolStripMenuItem(a.Name);
                    tsmi.Tag = a;
                    tsmi.CheckOnClick = true;

                    // With a selected application, only the item whose Name matches is checked;
                    // for apps A and B with selectedApp B, A is unchecked and B checked. With no
                    // selection, every item starts checked.
                    if (selectedApp != null)
                    {
                        tsmi.CheckState = (selectedApp.Name == a.Name) ? CheckState.Checked : CheckState.Unchecked;
                    }
                    else
                    {
                        tsmi.CheckState = CheckState.Checked;
                    }

                    tsmiApplications.DropDownItems.Add(tsmi);
                    // CheckOnClick flips the check before Click runs, so OnSelectApplications sees
                    // the new state of all items.
                    tsmi.Click += new System.EventHandler(OnSelectApplications);
                }
            }
        }

        /// <summary>
        /// The event broker delivers this on the UI thread, and it forwards the entry to the
        /// utilities logger.
        /// </summary>
        [EventSubscription("topic://NORRATRA/Core/Log", Thread = ThreadOption.UserInterface)]
        public void OnLog(object sender, LoggingEventArgs e)
        {
            _util.log(e.AssemblyName, e.Message, e.LogType, true);
        }

        [EventSubscription("topic://NORRATRA/OnSmartPartRightClicked", Thread = ThreadOption.UserInterface)]
        public void OnSmartPartRightClicked(object sender, SmartPartRightClickedEventArgs args)
        {
            // Smart parts that are not UserControls are ignored, and no menu appears for them.
            if (args.SmartPart is UserControl)
            {
                // Going through the property resolves _clickedWorkItem and _clickedPlugin, which
                // the next lines read.
                this.ClickedSmartPart = (UserControl)args.SmartPart;

                //refresh menu items
                this._miShowAnother.Visible = (this._clickedPlugin != null && this._clickedPlugin.MultipleInstance);
                // Pause shows checked when the owning work item is frozen. tsmiPause_Click inverts
                // this state, so each click toggles Frozen.
                this._miPause.Checked = (this._clickedWorkItem != null && this._clickedWorkItem is NORRATRAWorkItem && ((NORRATRAWorkItem)this._clickedWorkItem).Frozen);
                ILSGJobProgressMonitor[] monitors = GetMonitors();
                // Cancel appears only if the job progress service reports monitors for this smart
                // part.
                this._miCancel.Visible = (monitors != null && monitors.Length > 0);

                // The position is taken relative to the smart part control.
                _smartPartContextMenu.Show(args.SmartPart, args.Position);
            }
        }

        /// <summary>
        /// A null or empty collection does nothing. Otherwise fireQueryStringEvent can throw for an
        /// unknown topic or argument type, and that exception reaches the caller.
        /// </summary>
        public void setQueryStringParams(NameValueCollection nv)
        {
            if (nv == null || nv.Count == 0) return;

            this.fireQueryStringEvent(nv);
        }

        /// <summary>
        /// Runs DoSplash on a new thread so the modal splash has its own message loop while the
        /// main thread continues. The started thread is returned to the caller.
        /// </summary>
        public Thread Splash()
        {
            Thread splashThread = new Thread(DoSplash);
            splashThread.Start();

            return splashThread;
        }

        /// <summary>
        /// Only stores the text. The splash thread's timer copies it, so this method touches no
        /// control of the other thread.
        /// </summary>
        public void updateSplash(string msg)
        {
            this._msg = msg;
        }

        #endregion  //Public Methods

        #region Protected Methods

        /// <summary>
        /// Hooks each control added directly to the form, together with its whole subtree, so a
        /// click anywhere inside reaches Child_Click.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            AttachToControl(e.Control);
            base.OnControlAdded(e);
        }

        /// <summary>
        /// Mirrors OnControlAdded and unhooks the removed subtree.
        /// </summary>
        protected override void OnControlRemoved(ControlEventArgs e)
        {
            DetachFromControl(e.Control);
            base.OnControlRemoved(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion //Protected Methods

        #region Private Methods

        private void AttachToChildren(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                AttachToControl(c);
            }
        }

        /// <summary>
        /// Subscribes the four child handlers to the control and then recurses into its children.
        /// ControlAdded keeps later additions hooked too. Each call adds one more subscription.
        /// </summary>
        private void AttachToControl(Control c)
        {
            c.Click += new EventHandler(this.Child_Click);
            c.ControlAdded += new ControlEventHandler(this.Child_ControlAdded);
            c.ControlRemoved += new ControlEventHandler(this.Child_ControlRemoved);
            c.HelpRequested += new HelpEventHandler(this.Child_HelpRequested);

            AttachToChildren(c);
        }

        private void DetachFromChildren(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                DetachFromControl(c);
            }
        }

        /// <summary>
        /// Unhooks children before the control itself. A delegate built from the same method and
        /// target removes the one that AttachToControl added.
        /// </summary>
        private void DetachFromControl(Control c)
        {
            DetachFromChildren(c);

            c.Click -= new EventHandler(this.Child_Click);
            c.ControlAdded -= new ControlEventHandler(this.Child_ControlAdded);
            c.ControlRemoved -= new ControlEventHandler(this.Child_ControlRemoved);
            c.HelpRequested -= new HelpEventHandler(this.Child_HelpRequested);
        }

        /// <summary>
        /// Runs on the splash thread. The forms timer is created here so its ticks come through
        /// this thread's message loop, which ShowDialog runs until the splash closes. At the
        /// default 100 ms interval, the message is refreshed about ten times a second.
        /// </summary>
        private void DoSplash()
        {
            _splash = new Splash();
            System.Windows.Forms.Timer splashTimer = new System.Windows.Forms.Timer();
            splashTimer.Tick += new EventHandler(this.setSplashMessage);
            splashTimer.Start();
            _splash.ShowDialog();
        }

#pragma warning disable 612
        /// <summary>
        /// Fires the event topic named by the query string. With an argument type, it builds that
        /// EventArgs and fills its properties from prefixed keys. Without one, it fills a
        /// DictionaryEventArgs.
        /// </summary>
        private void fireQueryStringEvent(NameValueCollection nv)
        {
            string topic = nv[EVENTTOPIC_TOPIC];

            if (topic != null && topic != string.Empty)
            {
                // Topics are collected from the whole open tree under the root work item.
                Dictionary<string, EventTopic> topics = getEventTopics(workItem.RootWorkItem);

                if (!topics.ContainsKey(topic))
                {
                    throw new Exception("EventTopic " + topic + " can not be found.  Perhaps there is a typo or the assembly containing the type definition is not loaded.");
                }

                EventTopic et = topics[topic];

                if (et != null)
                {
                    string argTypeName = nv[EVENTTOPIC_TOPIC_ARG_TYPE];
                    if (argTypeName != null && argTypeName != string.Empty)
                    {
                        // Type.GetType returns null for an unknown name, which leads to the "not
                        // found" exception below. A type that is found but does not derive from
                        // EventArgs is rejected first.
                        Type type = Type.GetType(argTypeName);
                        if (type != null && !typeof(EventArgs).IsAssignableFrom(type))
                        {
                            throw new Exception("Event argument type " + argTypeName + " is not derived from EventArgs.");
                        }
                        if (type != null)
                        {
                            // The argument type needs a public parameterless constructor for
                            // Activator.CreateInstance.
                            EventArgs arg = (EventArgs)Activator.CreateInstance(type);
                            if (arg != null)
                            {
                                //Fill the properties
                                foreach (PropertyInfo pi in type.GetProperties())
                                {
                                    // Each public property is read from the key prefix plus its
                                    // name. A missing or empty value leaves the property at its
                                    // constructed default.
                                    string propertyValue = nv[EVENTTOPIC_TOPIC_ARG_PROPERTY + pi.Name];
                                    if (propertyValue != null && propertyValue != String.Empty)
                                    {
                                        if (pi.PropertyType.IsArray)
                                        {
                                            // For example, the key
                                            // EventTopic.Topic.ArgProperty.Ids with value 1|2|3 on
                                            // an int[] property yields {1, 2, 3}.
                                            string[] stringValues = propertyValue.Split(new char[] { '|' });
                                            Array values = Array.CreateInstance(pi.PropertyType.GetElementType(), stringValues.Length);
                                            for (int j = 0; j < stringValues.Length; j++)
                                            {
                                                values.SetValue(Convert.ChangeType(stringValues[j], pi.PropertyType.GetElementType()), j);
                                            }
                                            pi.SetValue(arg, values, null);
                                        }
                                        else
                                        {
                                            // Convert.ChangeType handles IConvertible targets such
                                            // as strings, numbers, enums' underlying types and
                                            // DateTime; other property types make it throw.
                                            pi.SetValue(arg, Convert.ChangeType(propertyValue, pi.PropertyType), null);
                                        }
                                    }
                                }
                                // Global scope lets subscribers anywhere in the work item tree
                                // receive the event.
                                et.Fire(this, arg, workItem, PublicationScope.Global);
                            }
                        }
                        else
                        {
                            throw new Exception("Event argument type " + argTypeName + " not found.");
                        }
                    }
                    else
                    {
                        // For example, EventTopic.Topic.DictionaryEventArg.Id=5 gives Data["Id"] =
                        // "5". A key equal to the bare prefix is skipped because nothing follows
                        // it.
                        DictionaryEventArgs e = new DictionaryEventArgs();
                        foreach (string key in nv.Keys)
                        {
                            if (key.StartsWith(EVENTTOPIC_TOPIC_DICTIONARYEVENTARG))
                            {
                                string s = key.Substring(EVENTTOPIC_TOPIC_DICTIONARYEVENTARG.Length);

                                if (!string.IsNullOrEmpty(s))
                                {
                                    e.Data[s] = nv[key];
                                }
                            }
                        }

                        et.Fire(this, e, workItem, PublicationScope.Global);
                    }
                }
            }
        }
#pragma warning restore 612

        /// <summary>
        /// Recursive walk over open work items. Every smart part is cast to ISmartPartInfoProvider,
        /// so a smart part of any other type throws.
        /// </summary>
        private List<ISmartPartInfoProvider> getAllSmartPartInfoProviders(WorkItem wi)
        {
            List<ISmartPartInfoProvider> smartParts = new List<ISmartPartInfoProvider>();

            foreach (KeyValuePair<string, object> kvp in wi.SmartParts)
                smartParts.Add((ISmartPartInfoProvider)kvp.Value);

            foreach (KeyValuePair<string, WorkItem> kvp in wi.WorkItems)
            {
                if (((NORRATRAWorkItem)kvp.Value).Closed)
                    continue;

                List<ISmartPartInfoProvider> smartPart = getAllSmartPartInfoProviders(kvp.Value);

                if (smartPart != null)
                    smartParts.AddRange(smartPart);
            }

            return smartParts;
        }

        /// <summary>
        /// Depth-first walk. A work item's own smart parts come before those of its descendants,
        /// and closed children are skipped with their whole subtrees.
        /// </summary>
        private List<object> getAllSmartParts(WorkItem wi)
        {
            List<object> smartParts = new List<object>();

            foreach (KeyValuePair<string, object> kvp in wi.SmartParts)
                smartParts.Add(kvp.Value);

            foreach (KeyValuePair<string, WorkItem> kvp in wi.WorkItems)
            {
                if (((NORRATRAWorkItem)kvp.Value).Closed)
                    continue;

                List<object> smartPart = getAllSmartParts(kvp.Value);

                if (smartPart != null && smartPart.Count > 0)
                    smartParts.AddRange(smartPart);
            }

            return smartParts;
        }

        /// <summary>
        /// The first topic found for a name wins. Because a work item's own topics are added before
        /// its children's, an ancestor's entry takes precedence.
        /// </summary>
        private Dictionary<string, EventTopic> getEventTopics(WorkItem wi)
        {
            Dictionary<string, EventTopic> topics = new Dictionary<string, EventTopic>();

            if (wi.EventTopics != null && wi.EventTopics.Count > 0)
            {
                foreach (KeyValuePair<string, EventTopic> kvp in wi.EventTopics)
                    if (!topics.ContainsKey(kvp.Key))
                        topics.Add(kvp.Key, kvp.Value);
            }

            foreach (KeyValuePair<string, WorkItem> kvp in wi.WorkItems)
            {
                if (((NORRATRAWorkItem)kvp.Value).Closed)
                    continue;

                Dictionary<string, EventTopic> t = getEventTopics(kvp.Value);

                if (t != null && t.Count > 0)
                {
                    foreach (string s in t.Keys)
                        if (!topics.ContainsKey(s))
                            topics.Add(s, t[s]);
                }
            }

            return topics;
        }
        
        /// <summary>
        /// Returns null when nothing was clicked or the service is missing. Otherwise it returns
        /// whatever the service reports for the clicked smart part.
        /// </summary>
        private ILSGJobProgressMonitor[] GetMonitors()
        {
            if (this._clickedSmartPart != null)
            {
                ILSGJobProgressManagerService jpm = this.workItem.Services.Get<ILSGJobProgressManagerService>();

                if (jpm != null)
                    return jpm.ActiveMonitors(this._clickedSmartPart);
            }

            return null;
        }

        /// <summary>
        /// Every enumerated module info must be a NORRATRADependentModuleInfo, or the cast throws.
        /// </summary>
        private List<NORRATRAPlugin> getMultipleInstancePlugins()
        {
            List<NORRATRAPlugin> plugins = new List<NORRATRAPlugin>();

            //go through all the modules, find the multipleinstance plugins
            NORRATRADependentModuleInfo dmi;
            foreach (IModuleInfo imi in this.workItem.RootWorkItem.Services.Get<IModuleEnumerator>().EnumerateModules())
            {
                dmi = (NORRATRADependentModuleInfo)imi;

                if (dmi.Plugin.MultipleInstance)
                    plugins.Add(dmi.Plugin);
            }

            return plugins;
        }

        /// <summary>
        /// Serializes the specified object and returns the byte array.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>byte array of serialized data</returns>
        private byte[] GetSerializedBytes(object obj)
        {
            // BinaryFormatter needs the object's type to be serializable. The stream is closed
            // even when serialization throws, and the exception then propagates with no bytes
            // returned.
            byte[] data = null;

            System.IO.MemoryStream memStrm = new System.IO.MemoryStream();
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binFrmt = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

            try
            {
                binFrmt.Serialize(memStrm, obj);
                data = memStrm.ToArray();
            }
            finally
            {
                memStrm.Close();
            }

            return data;
        }

        /// <summary>
        /// Produces one line per NORRATRAWorkItem, in the form "FullTypeName: activations", depth
        /// first. Unlike the other walkers, it also descends into closed children.
        /// </summary>
        private string GetUsageInfo(WorkItem wi)
        {
            StringBuilder sb = new StringBuilder();

            if (wi != null && wi is NORRATRAWorkItem)
            {
                sb.AppendLine(wi.GetType().FullName + ": " + ((NORRATRAWorkItem)wi).NumActivations);
            }

            foreach (KeyValuePair<string, WorkItem> kvp in wi.WorkItems)
                sb.Append(this.GetUsageInfo(kvp.Value));

            return sb.ToString();
        }

        /// <summary>
        /// Depth-first search that returns the first open work item whose SmartParts contain the
        /// control, or null if none does.
        /// </summary>
        private WorkItem GetWorkItem(UserControl smartPart, WorkItem wi)
        {
            //if this work item contains the smart part, return the parent work item
            if (wi.SmartParts.ContainsObject(smartPart)) return wi;

            //otherwise recusively call children nodes to see if they contain the workspace
            foreach (KeyValuePair<string,WorkItem> kvp in wi.WorkItems)
            {
                if (((NORRATRAWorkItem)kvp.Value).Closed)
                    continue;

                WorkItem res = GetWorkItem(smartPart, kvp.Value);

                if (res != null) return res;
            }

            return null;
        }
        
        /// <summary>
        /// Requires the job progress service among workItem's services. Its ActiveStatusChanged
        /// event starts and stops the blink timer.
        /// </summary>
        private void JobProgressInit()
        {
            ILSGJobProgressManagerService jpms = this.workItem.Services.Get<ILSGJobProgressManagerService>();
            jpms.ActiveStatusChanged += new EventHandler<NORRATRAJobProgressActiveStatusEventArgs>(jpms_ActiveStatusChanged);

            _jobTimer = new System.Windows.Forms.Timer();
            // At 200 ms per tick, the bulb changes state five times a second.
            _jobTimer.Interval = 200;
            _jobTimer.Tick += new EventHandler(_jobTimer_Tick);

            // Index 0 must be the unlit bulb and index 1 the lit one, because _jobTimer_Tick and
            // jpms_ActiveStatusChanged rely on that order.
            ResourceManager resources = new ResourceManager("NORRATRA.Shell.Properties.Resources", this.GetType().Assembly);

            _jobImageList = new ImageList();
            Bitmap bmpOff = (Bitmap)resources.GetObject("LightBulbOff");
            _jobImageList.Images.Add(bmpOff);
            // The top-left pixel of the unlit bitmap sets the transparent color for the whole
            // list.
            _jobImageList.TransparentColor = bmpOff.GetPixel(0, 0);

            _jobImageList.Images.Add((Bitmap)resources.GetObject("RedLightBulbOn"));

            this._currentJobImage = 0;
            this.tsslblJobs.Image = _jobImageList.Images[_currentJobImage];
        }

        /// <summary>
        /// For each item in each open work item whose type maps to a plugin, every public property
        /// whose attribute marks it user-overridable is serialized into the user record. A new
        /// entry is added only for a non-null value, and an existing entry is overwritten only by a
        /// non-null value, so null never clears a stored setting.
        /// </summary>
        private void SaveUserProperties(WorkItem wi)
        {
            NORRATRAUser lu = _util.GetUser();

            foreach (KeyValuePair<string, object> kvp in wi.Items)
            {
                object o = kvp.Value;
                NORRATRAPlugin plugin = _util.getPluginFromType(o.GetType());
                NORRATRAPluginProperty pp;

                if (plugin == null)
                    continue;

                //foreach configurable property in this plugin
                foreach (PropertyInfo p in o.GetType().GetProperties())
                {
                    foreach (NORRATRAConfigurablePropertyAttribute cpa in p.GetCustomAttributes(typeof(NORRATRAConfigurablePropertyAttribute), true))
                    {
                        if (cpa.UserOverridable)
                        {
#pragma warning disable 612
                            pp = lu.GetPluginProperty(plugin.Id, p.Name);
#pragma warning restore 612

                            if (pp == null)
                            {
                                pp = new NORRATRAPluginProperty();
                                pp.Plugin = plugin;
                                pp.Property = new NORRATRAProperty();
                                pp.Property.Name = p.Name;

                                object v = p.GetValue(kvp.Value, null);

                                if (v != null)
                                {
                                    pp.Property.Value = GetSerializedBytes(v);

#pragma warning disable 612
                                    lu.AddPluginProperty(pp);
#pragma warning restore 612
                                }
                            }
                            else
                            {
                                object v = p.GetValue(kvp.Value, null);
                                if (v != null) pp.Property.Value = GetSerializedBytes(v);
                            }
                        }
                    }
                }
            }

            // Recurses into open children, so the whole open tree is captured.
            foreach (KeyValuePair<string, WorkItem> kvp in wi.WorkItems)
            {
                if(((NORRATRAWorkItem)kvp.Value).Closed)
                    continue;

                SaveUserProperties(kvp.Value);
            }
        }

        /// <summary>
        /// Deserializes the bytes into property propName of every item, across the open tree, whose
        /// plugin Id equals pluginId. The property must carry a configurable-property attribute,
        /// and each match gets its own freshly deserialized instance.
        /// </summary>
        private void SetProp(int pluginId, string propName, byte[] value, WorkItem wi)
        {
            foreach (KeyValuePair<string, object> kvp in wi.Items)
            {
                object o = kvp.Value;
                NORRATRAPlugin p = _util.getPluginFromType(o.GetType());

                if (p != null && p.Id == pluginId)
                {
                    foreach (PropertyInfo pi in o.GetType().GetProperties())
                    {
                        foreach (NORRATRAConfigurablePropertyAttribute cpa in pi.GetCustomAttributes(typeof(NORRATRAConfigurablePropertyAttribute), true))
                        {
                            if (pi.Name == propName)
                            {
                                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binFrmt = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                                System.IO.MemoryStream memStrm = new System.IO.MemoryStream(value);

                                try
                                {
                                    object v = binFrmt.Deserialize(memStrm);
                                    pi.SetValue(o, v, null);
                                }
                                finally
                                {
                                    memStrm.Close();
                                }
                            }
                        }
                    }
                }
            }

            foreach (KeyValuePair<string, WorkItem> kvp in wi.WorkItems)
            {
                if (((NORRATRAWorkItem)kvp.Value).Closed)
                    continue;

                SetProp(pluginId, propName, value, kvp.Value);
            }
        }

        /// <summary>
        /// Runs on the splash thread, which owns _splash.
        /// </summary>
        private void setSplashMessage(object sender, EventArgs e)
        {
            this._splash.Msg = this._msg;
        }

        /// <summary>
        /// Marks each unfinished monitor as canceled before running its cancel callback. Monitors
        /// already done are left alone.
        /// </summary>
        private void tsmiCancel_Click(object sender, EventArgs e)
        {
            ILSGJobProgressMonitor[] monitors = GetMonitors();
            if (monitors != null)
            {
                foreach (ILSGJobProgressMonitor monitor in monitors)
                {
                    if (!monitor.IsDone)
                    {
                        monitor.Canceled = true;
                        monitor.JobCancelCallback.Run();
                    }
                }
            }
        }

        /// <summary>
        /// Inverts the checked state that OnSmartPartRightClicked copied from Frozen when the menu
        /// opened, so a frozen item thaws and vice versa.
        /// </summary>
        private void tsmiPause_Click(object sender, EventArgs e)
        {
            if (this._clickedWorkItem == null)
                return;

            if (this._clickedWorkItem is NORRATRAWorkItem)
            {
                NORRATRAWorkItem lwi = this._clickedWorkItem as NORRATRAWorkItem;
                lwi.Frozen = !this._miPause.Checked;
            }
        }

        /// <summary>
        /// The sender here is a context MenuItem, not a ToolStripItem, so the help window opens on
        /// the clicked plugin.
        /// </summary>
        private void tsmiPluginHelp_Click(object sender, EventArgs e)
        {
            this.OnHelpNORRATRA(sender, e);
        }

        /// <summary>
        /// Does nothing unless the clicked smart part belongs to a NORRATRAWorkItem.
        /// </summary>
        private void tsmiShowAnother_Click(object sender, EventArgs e)
        {
            if (this._clickedWorkItem == null || !(this._clickedWorkItem is NORRATRAWorkItem))
                return;

            ((NORRATRAWorkItem)this._clickedWorkItem).ShowAnother();
        }

        #region File Menu

        /// <summary>
        /// Closing raises FormClosed, which saves user settings.
        /// </summary>
        public void OnFileExit(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The export dialog is created once and reused. Its exportable smart parts and formats are
        /// refreshed on each call.
        /// </summary>
        public void OnFileExport(object sender, EventArgs e)
        {
            if (_exportDialog == null)
                _exportDialog = new NORRATRAExportDialog();

            _exportDialog.SmartParts = this.ExportableSmartParts;
            _exportDialog.ExportFormats = _util.getExportFormats();

            _exportDialog.ShowDialog();

            if (_exportDialog.DialogResult == DialogResult.OK && _exportDialog.SelectedSmartParts != null)
            {
                List<NORRATRAPlugin> exportedPlugins = new List<NORRATRAPlugin>();
                List<string> smartParts = new List<string>();

                // dynamically create a norratra-root element to house our content
                // from plugins
                XmlDocument NorratraDoc = new XmlDocument();
                // Builds one norratra-root document with a norratra-plugin element per selected
                // smart part. Each element carries the plugin name and view description as
                // attributes and the smart part's imported export root as its child.
                XmlElement NorratraRoot = NorratraDoc.CreateElement("norratra-root", NORRATRA_NAMESPACE_URN);
                NorratraDoc.AppendChild(NorratraRoot);


                foreach (KeyValuePair<ILSGExportable, NORRATRAPlugin> kvp in _exportDialog.SelectedSmartParts)
                {
                    // Distinct plugins and smart part type names are collected for transform
                    // alongside the document.
                    if (!exportedPlugins.Contains(kvp.Value)) exportedPlugins.Add(kvp.Value);
                    if (!smartParts.Contains(kvp.Key.GetType().FullName)) smartParts.Add(kvp.Key.GetType().FullName);

                    XmlElement norratraPluginElem = NorratraDoc.CreateElement("norratra-plugin", NORRATRA_NAMESPACE_URN);
                    norratraPluginElem.SetAttribute("plugin", kvp.Value.Name);
                    norratraPluginElem.SetAttribute("view", kvp.Key.Description);
                    NorratraRoot.AppendChild(norratraPluginElem);

                    XmlDocument exportDoc = kvp.Key.Export();
                    // A null export or an export without a root element leaves the plugin element
                    // empty.
                    if (exportDoc != null && exportDoc.DocumentElement != null)
                    {
                        XmlNode exportedNode = NorratraDoc.ImportNode(exportDoc.DocumentElement, true);
                        norratraPluginElem.AppendChild(exportedNode);
                    }
                }

                // The transformed bytes are written in one piece to the chosen file, replacing any
                // existing content.
                byte[] transformedXml = _util.transform(NorratraDoc, exportedPlugins, smartParts, _exportDialog.ExportFormat);
                System.IO.File.WriteAllBytes(_exportDialog.SaveToFilename, transformedXml);


                if (_exportDialog.LaunchApp )
                {
                    // Hands the file path to the shell, so the program associated with the file
                    // type opens it.
                    System.Diagnostics.Process.Start(_exportDialog.SaveToFilename);
                }
            }
        }
  
        /// <summary>
        /// Shows the plugin manager with current plugins, applications and user. On OK it stores
        /// the selected plugins and applications in the user record, saves it, and offers a
        /// restart.
        /// </summary>
        public void OnFilePlugins(object sender, EventArgs e)
        {
            if (_mngPlugins == null)
                _mngPlugins = new ManagePlugins();

            _mngPlugins.Plugins = _util.getPlugins();
            _mngPlugins.Apps = _util.getApplications();
            _mngPlugins.CurrentUser = _util.GetUser();

            _mngPlugins.ShowDialog();

            if (_mngPlugins.DialogResult == DialogResult.OK)
            {
                NORRATRAUser lu = _util.GetUser();

                // With no stored user, a new record keyed by the current logon is created.
                if (lu == null)
                {
                    lu = new NORRATRAUser();
                    lu.LogonID = _util.getCurrentUser();
                }

                lu.Plugins = _mngPlugins.SelectedPlugins;
                lu.Applications = _mngPlugins.SelectedApps;

                _util.saveUser(lu, _util.getCurrentUser());

                DialogResult dr = MessageBox.Show("NORRATRA must be restarted to enable your plugin selections.  Restart NORRATRA now?", "Restart NORRATRA?", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (dr == DialogResult.Yes)
                {
                    // Restarting exits the application, which closes this form and runs its
                    // FormClosed save.
                    Application.Restart();
                }
            }
        }

        #endregion //File Menu

        #region Help

        public void OnHelpAbout(object sender, EventArgs e)
        {
            // The About form is created once in the constructor and shown modally each time.
            _aboutFrm.ShowDialog();
        }

        /// <summary>
        /// The help window is modeless and reused until it is disposed. It preselects the plugin
        /// from the last click, except when opened from the Help menu item, which clears the
        /// selection.
        /// </summary>
        public void OnHelpNORRATRA(object sender, EventArgs e)
        {
            if (_hlpHelp == null || _hlpHelp.IsDisposed)
            {
                _hlpHelp = new NORRATRAHelpDialog();
            }

            _hlpHelp.SelectedPlugin = _clickedPlugin;

            if (sender is ToolStripItem && ((ToolStripItem)sender).Name == "tsmiNORRATRAHelp")
            {
                _hlpHelp.SelectedPlugin = null;
            }

            _hlpHelp.Plugins = _util.getPlugins();
            _hlpHelp.Apps = _util.getApplications();

            _hlpHelp.Show();
        }

        #endregion //Help

        #region Applications Menu
        
        /// <summary>
        /// Collects the DLL base names from the files of every checked application's plugins plus
        /// the user's own plugins. It then shows each open direct child work item whose defining
        /// assembly's simple name is in that set and hides the rest. For example, a file
        /// Foo.Bar.dll yields Foo.Bar, which matches work items from the assembly Foo.Bar.
        /// </summary>
        public void OnSelectApplications(object sender, EventArgs e)
        {
            List<NORRATRAApplication> listSelectedApps = new List<NORRATRAApplication>();
            List<string> listPluginAssemblyNames = new List<string>();

            // Each drop-down entry is cast to ToolStripMenuItem with a NORRATRAApplication in Tag,
            // as ConfigureUI builds them.
            foreach (ToolStripMenuItem tsmi in this.tsmiApplications.DropDownItems)
            {
                if (tsmi.Checked)
                    listSelectedApps.Add((NORRATRAApplication)tsmi.Tag);
            }

            foreach (NORRATRAApplication app in listSelectedApps)
            {
                if (app.Plugins != null)
                {
                    foreach (NORRATRAPlugin plugin in app.Plugins)
                    {
                        List<NORRATRAFile> filelist = plugin.getFilesToDownload();

                        if (filelist != null)
                        {
                            foreach (NORRATRAFile file in filelist)
                            {
                                // The extension test ignores case through ToUpper, but the later
                                // name comparison with List.Contains is case-sensitive.
                                if (file.FileName.ToUpper().EndsWith(".DLL"))
                                {
                                    // Only the final extension is removed, so dots inside the
                                    // assembly name survive.
                                    int idx = file.FileName.LastIndexOf('.');

                                    string pluginAssemblyName = file.FileName.Remove(idx);

                                    if (!listPluginAssemblyNames.Contains(pluginAssemblyName))
                                        listPluginAssemblyNames.Add(pluginAssemblyName);
                                }
                            }
                        }
                    }
                }
            }

            //finally process private plugins
            NORRATRAUser user = this._util.GetUser();

            if (user.Plugins != null && user.Plugins.Length > 0)
            {
                foreach (NORRATRAPlugin plugin in user.Plugins)
                {
                    List<NORRATRAFile> filelist = plugin.getFilesToDownload();

                    if (filelist != null)
                    {
                        foreach (NORRATRAFile file in filelist)
                        {
                            if (file.FileName.ToUpper().EndsWith(".DLL"))
                            {
                                int idx = file.FileName.LastIndexOf('.');
                                string pluginAssemblyName = file.FileName.Remove(idx);
                                if (!listPluginAssemblyNames.Contains(pluginAssemblyName))
                                    listPluginAssemblyNames.Add(pluginAssemblyName);
                            }
                        }
                    }
                }
            }

            //go through each item in the WorkSpaces collection.  if the workitem
            //is declared in the assembly, then
            foreach (KeyValuePair<string, WorkItem> kvp in this.workItem.WorkItems)
            {
                if (((NORRATRAWorkItem)kvp.Value).Closed)
                    continue;

                NORRATRAWorkItem lwi = (NORRATRAWorkItem)kvp.Value;
                // The simple assembly name is compared, without version or culture.
                string assemblyName = lwi.GetType().Assembly.GetName().Name;

                if (!listPluginAssemblyNames.Contains(assemblyName))
                    lwi.Hide();
                else
                    lwi.Show();
            }
        }
               
        #endregion //Applications Menu

        #region Timer
        
        /// <summary>
        /// Alternates the index: 0 becomes 1, and 1 or more becomes 0.
        /// </summary>
        private void _jobTimer_Tick(object sender, EventArgs e)
        {
            if (_currentJobImage >= 1)
            {
                _currentJobImage = 0;
            }
            else
            {
                _currentJobImage++;
            }

            this.tsslblJobs.Image = _jobImageList.Images[_currentJobImage];
        }

        #endregion //Timer

        #region Event handlers

        /// <summary>
        /// F1 in any hooked control behaves like the context menu's Help item, opening help for the
        /// last clicked plugin.
        /// </summary>
        private void Child_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            this._miHelp.PerformClick();
        }

        /// <summary>
        /// Walks up the parent chain from the clicked control until it finds a UserControl subclass
        /// implementing ISmartPartInfoProvider, which becomes ClickedSmartPart. If the top is
        /// reached without a match, nothing changes.
        /// </summary>
        private void Child_Click(object sender, EventArgs e)
        {
            Control control = sender as Control;
            
            Type t = control.GetType();

            if (t.IsSubclassOf(typeof(UserControl)) && t.GetInterface(typeof(ISmartPartInfoProvider).FullName) != null)
            {
                ClickedSmartPart = control as UserControl;
            }
            else
            {
                Control parent = control.Parent;

                if (parent != null)
                    this.Child_Click(parent, e);
            }
        }

        private void Child_ControlAdded(object sender, ControlEventArgs e)
        {
            AttachToControl(e.Control);
        }

        private void Child_ControlRemoved(object sender, ControlEventArgs e)
        {
            DetachFromControl(e.Control);
        }

        /// <summary>
        /// Publishes SHELL_TERMINATING first so subscribers can react. It then copies plugin
        /// property values from the open work items into the user record and persists that record
        /// before the form is disposed.
        /// </summary>
        private void DiscoveryShellForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            DictionaryEventArgs eventArgs = new DictionaryEventArgs();
            eventArgs.Data.Add("TYPE", "SHELL_TERMINATING");
            eventArgs.Data.Add("DISPLAYNAME", "SHELL_TERMINATING");

            ShellEvent(this, eventArgs);

            SaveUserProperties(this.workItem);

            _util.saveUser(_util.GetUser(), _util.getCurrentUser());

            base.Dispose();
        }

        /// <summary>
        /// Applies application visibility before announcing SHELL_LOAD_COMPLETE, so subscribers see
        /// the final set of shown work items. OnSelectApplications ignores its arguments, so null
        /// is passed.
        /// </summary>
        private void DiscoveryShellForm_Load(object sender, EventArgs e)
        {
            OnSelectApplications(this, null);

            //raise a shell event letting everyone know that the shell has loaded.
            DictionaryEventArgs eventArgs = new DictionaryEventArgs();
            eventArgs.Data.Add("TYPE", "SHELL_LOAD_COMPLETE");
            eventArgs.Data.Add("DISPLAYNAME", "SHELL_LOAD_COMPLETE");

            ShellEvent(this, eventArgs);
        }

        /// <summary>
        /// If no modules were loaded, the plugin manager opens at once so the user can choose
        /// plugins.
        /// </summary>
        private void DiscoveryShellForm_Shown(object sender, EventArgs e)
        {
            IModuleInfo[] modules = this.workItem.RootWorkItem.Services.Get<IModuleEnumerator>().EnumerateModules();

            if (modules == null || modules.Length == 0)
            {
                OnFilePlugins(this, null);
            }
        }

        /// <summary>
        /// Active status starts the blink. Inactive status stops it and resets the bulb to unlit,
        /// so it never stays lit after jobs end.
        /// </summary>
        private void jpms_ActiveStatusChanged(object sender, NORRATRAJobProgressActiveStatusEventArgs e)
        {
            if (e.ActiveStatus)
            {
                _jobTimer.Start();
            }
            else
            {
                _jobTimer.Stop();
                this._currentJobImage = 0;
                this.tsslblJobs.Image = this._jobImageList.Images[this._currentJobImage];
            }
        }

        /// <summary>
        /// For each module, loads the plugin assembly from the application base directory and
        /// instantiates the first UserControl type implementing ILSGConfigurationGUI, after
        /// Init(false). Stored values are preloaded into its configurable properties. On OK, each
        /// non-null value is pushed into the live plugin objects, collected into the user record
        /// and saved.
        /// </summary>
        private void tsmiOptions_Click(object sender, System.EventArgs e)
        {
            if (_optionsDialog == null || _optionsDialog.IsDisposed)
            {
                _optionsDialog = new NORRATRAOptionsDialog();
            }

            NORRATRAUser lu = _util.GetUser();
            Dictionary<NORRATRAPlugin, ILSGConfigurationGUI> options = new Dictionary<NORRATRAPlugin, ILSGConfigurationGUI>();

            //get all plugins.  we'll try to load the config gui if there is one
            foreach (IModuleInfo imi in this.workItem.RootWorkItem.Services.Get<IModuleEnumerator>().EnumerateModules())
            {
                NORRATRADependentModuleInfo dmi = (NORRATRADependentModuleInfo)imi;

                Assembly a = Assembly.LoadFrom(System.AppDomain.CurrentDomain.BaseDirectory + dmi.Plugin.AssemblyFile.FileName);

                foreach (Type t in a.GetTypes())
                {
                    if (t.IsSubclassOf(typeof(UserControl)) &&
                        t.GetInterface(typeof(ILSGConfigurationGUI).FullName) != null)
                    {
                        object o = Activator.CreateInstance(t);
                        ((ILSGConfigurationGUI)o).Init(false);

                        NORRATRAPlugin p = dmi.Plugin;

                        foreach (PropertyInfo pi in t.GetProperties())
                        {
                            foreach (NORRATRAConfigurablePropertyAttribute cpa in pi.GetCustomAttributes(typeof(NORRATRAConfigurablePropertyAttribute), true))
                            {
#pragma warning disable 612
                                // The user and the attribute's overridable flag go to GetProperty.
                                // A null result leaves the configuration GUI's own default.
                                NORRATRAProperty prop = p.GetProperty(pi.Name, lu, cpa.UserOverridable);
#pragma warning restore 612
                                if (prop != null)
                                {
                                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binFrmt = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                                    // The binder, built for the property type, resolves types
                                    // while the stored bytes are deserialized.
                                    binFrmt.Binder = new Strategies.NORRATRAPropertyBinder(pi.PropertyType);
                                    System.IO.MemoryStream memStrm = new System.IO.MemoryStream(prop.Value);

                                    try
                                    {
                                        object propValue = binFrmt.Deserialize(memStrm);
                                        pi.SetValue(o, propValue, null);
                                    }
                                    finally
                                    {
                                        memStrm.Close();
                                    }
                                }
                            }
                        }
                        // The break keeps one configuration GUI per module. Add throws if two
                        // modules share a plugin key.
                        options.Add(dmi.Plugin, (ILSGConfigurationGUI)o);
                        break;
                    }
                }
            }

            _optionsDialog.Plugins = options;
            DialogResult dr = _optionsDialog.ShowDialog();
            if (dr == DialogResult.OK)
            {
                foreach (KeyValuePair<NORRATRAPlugin, ILSGConfigurationGUI> kvp in _optionsDialog.Plugins)
                {
                    foreach (PropertyInfo pi in kvp.Value.GetType().GetProperties())
                    {
                        foreach (NORRATRAConfigurablePropertyAttribute cpa in pi.GetCustomAttributes(typeof(NORRATRAConfigurablePropertyAttribute), true))
                        {
                            object v = pi.GetValue(kvp.Value, null);
                            // Serializes the GUI value and writes it into every open object of
                            // that plugin, so the change takes effect without a restart.
                            if (v != null) SetProp(kvp.Key.Id, pi.Name, GetSerializedBytes(v), this.workItem);
                        }
                    }
                }

                // Reads the values just set on the live objects back into the user record before
                // saving it.
                SaveUserProperties(this.workItem);

                _util.saveUser(lu, _util.getCurrentUser());
            }
        }

        private void tsslblJobs_Click(object sender, EventArgs e)
        {
            // Clicking the jobs label opens the job progress view from the same service that
            // drives the blink.
            ILSGJobProgressManagerService jpms = this.workItem.Services.Get<ILSGJobProgressManagerService>();
            jpms.ShowJobProgressView();
        }

        #endregion //Event handlers

        #region Events

        /// <summary>
        /// Published on the shell topic through the event broker. Load and close send it with TYPE
        /// and DISPLAYNAME keys.
        /// </summary>
        [EventPublication("topic://NORRATRA/ShellEvent")]
        public event EventHandler<DictionaryEventArgs> ShellEvent;

        #endregion //Events

        #endregion //Private Methods

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer layout. tsslblPadding springs to push the jobs label to the right, and
        /// tsmiApplications gets the Name that ConfigureUI looks up. Load, Shown, FormClosed and
        /// menu handlers are attached here.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DiscoveryShellForm));
            this.toolStripContainer1 = new ToolStripContainer();
            this.mainStatusStrip = new StatusStrip();
            this.tsslblUserID = new ToolStripStatusLabel();
            this.tsslblHost = new ToolStripStatusLabel();
            this.tsslblPadding = new ToolStripStatusLabel();
            this.tsslblJobs = new ToolStripStatusLabel();
            this.layoutWorkspace = new DeckWorkspace();
            this.mainMenuStrip = new MenuStrip();
            this.File = new ToolStripMenuItem();
            this.tsmiApplicationsPlugins = new ToolStripMenuItem();
            this.tsmiExport = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.tsmiExit = new ToolStripMenuItem();
            this.tsmiApplications = new ToolStripMenuItem();
            this.toolsToolStripMenuItem = new ToolStripMenuItem();
            this.tsmiOptions = new ToolStripMenuItem();
            this.helpToolStripMenuItem = new ToolStripMenuItem();
            this.tsmiNORRATRAHelp = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.tsmiHelpAbout = new ToolStripMenuItem();
            this.toolStripContainer1.BottomToolStripPanel.SuspendLayout();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.mainStatusStrip.SuspendLayout();
            this.mainMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripContainer1
            // 
            this.toolStripContainer1.BottomToolStripPanel.Controls.Add(this.mainStatusStrip);
            this.toolStripContainer1.ContentPanel.Controls.Add(this.layoutWorkspace);
            this.toolStripContainer1.ContentPanel.Size = new Size(710, 468);
            this.toolStripContainer1.Dock = DockStyle.Fill;
            this.toolStripContainer1.LeftToolStripPanelVisible = false;
            this.toolStripContainer1.Location = new Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.RightToolStripPanelVisible = false;
            this.toolStripContainer1.Size = new Size(710, 514);
            this.toolStripContainer1.TabIndex = 3;
            this.toolStripContainer1.Text = "toolStripContainer1";
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.mainMenuStrip);
            // 
            // mainStatusStrip
            // 
            this.mainStatusStrip.Dock = DockStyle.None;
            this.mainStatusStrip.Items.AddRange(new ToolStripItem[] {
                this.tsslblUserID,
                this.tsslblHost,
                this.tsslblPadding,
                this.tsslblJobs});
            this.mainStatusStrip.Location = new Point(0, 0);
            this.mainStatusStrip.Name = "mainStatusStrip";
            this.mainStatusStrip.Size = new Size(710, 22);
            this.mainStatusStrip.TabIndex = 1;
            this.mainStatusStrip.TabStop = true;
            this.mainStatusStrip.Text = "statusStrip1";
            // 
            // tsslblUserID
            // 
            this.tsslblUserID.Image = ((Image)(resources.GetObject("tsslblUserID.Image")));
            this.tsslblUserID.ImageTransparentColor = Color.White;
            this.tsslblUserID.Margin = new Padding(2);
            this.tsslblUserID.Name = "tsslblUserID";
            this.tsslblUserID.Size = new Size(55, 18);
            this.tsslblUserID.Text = "user id";
            // 
            // tsslblHost
            // 
            this.tsslblHost.Image = NORRATRA.Shell.Properties.Resources.host;
            this.tsslblHost.Margin = new Padding(2);
            this.tsslblHost.Name = "tsslblHost";
            this.tsslblHost.Size = new Size(44, 18);
            this.tsslblHost.Text = "host";
            // 
            // tsslblPadding
            // 
            this.tsslblPadding.Enabled = false;
            this.tsslblPadding.Name = "tsslblPadding";
            this.tsslblPadding.Size = new Size(545, 17);
            this.tsslblPadding.Spring = true;
            // 
            // tsslblJobs
            // 
            this.tsslblJobs.Image = NORRATRA.Shell.Properties.Resources.LightBulbOff;
            this.tsslblJobs.Name = "tsslblJobs";
            this.tsslblJobs.Size = new Size(43, 17);
            this.tsslblJobs.Text = "jobs";
            this.tsslblJobs.Click += new EventHandler(this.tsslblJobs_Click);
            // 
            // layoutWorkspace
            // 
            this.layoutWorkspace.Dock = DockStyle.Fill;
            this.layoutWorkspace.Location = new Point(0, 0);
            this.layoutWorkspace.Name = "layoutWorkspace";
            this.layoutWorkspace.Size = new Size(710, 468);
            this.layoutWorkspace.TabIndex = 3;
            this.layoutWorkspace.Text = "deckWorkspace1";
            // 
            // mainMenuStrip
            // 
            this.mainMenuStrip.Dock = DockStyle.None;
            this.mainMenuStrip.Items.AddRange(new ToolStripItem[] {
                this.File,
                this.tsmiApplications,
                this.toolsToolStripMenuItem,
                this.helpToolStripMenuItem});
            this.mainMenuStrip.Location = new Point(0, 0);
            this.mainMenuStrip.Name = "mainMenuStrip";
            this.mainMenuStrip.Size = new Size(710, 24);
            this.mainMenuStrip.TabIndex = 2;
            this.mainMenuStrip.Text = "menuStrip1";
            // 
            // File
            // 
            this.File.DropDownItems.AddRange(new ToolStripItem[] {
                this.tsmiApplicationsPlugins,
                this.tsmiExport,
                this.toolStripSeparator2,
                this.tsmiExit});
            this.File.Name = "File";
            this.File.Size = new Size(35, 20);
            this.File.Text = "&File";
            // 
            // tsmiApplicationsPlugins
            // 
            this.tsmiApplicationsPlugins.Name = "tsmiApplicationsPlugins";
            this.tsmiApplicationsPlugins.Size = new Size(194, 22);
            this.tsmiApplicationsPlugins.Text = "&Applications/Plugins ...";
            this.tsmiApplicationsPlugins.Click += new EventHandler(this.OnFilePlugins);
            // 
            // tsmiExport
            // 
            this.tsmiExport.Name = "tsmiExport";
            this.tsmiExport.Size = new Size(194, 22);
            this.tsmiExport.Text = "&Export ...";
            this.tsmiExport.Click += new EventHandler(this.OnFileExport);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(191, 6);
            // 
            // tsmiExit
            // 
            this.tsmiExit.Name = "tsmiExit";
            this.tsmiExit.Size = new Size(194, 22);
            this.tsmiExit.Text = "E&xit";
            this.tsmiExit.Click += new EventHandler(this.OnFileExit);
            // 
            // tsmiApplications
            // 
            this.tsmiApplications.Name = "tsmiApplications";
            this.tsmiApplications.Size = new Size(76, 20);
            this.tsmiApplications.Text = "&Applications";
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.tsmiOptions});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Size = new Size(44, 20);
            this.toolsToolStripMenuItem.Text = "&Tools";
            // 
            // tsmiOptions
            // 
            this.tsmiOptions.Name = "tsmiOptions";
            this.tsmiOptions.Size = new Size(152, 22);
            this.tsmiOptions.Text = "&Options ...";
            this.tsmiOptions.Click += new EventHandler(this.tsmiOptions_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.tsmiNORRATRAHelp,
                this.toolStripSeparator1,
                this.tsmiHelpAbout});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new Size(40, 20);
            this.helpToolStripMenuItem.Text = "&Help";
            // 
            // tsmiNORRATRAHelp
            // 
            this.tsmiNORRATRAHelp.Name = "tsmiNORRATRAHelp";
            this.tsmiNORRATRAHelp.Size = new Size(152, 22);
            this.tsmiNORRATRAHelp.Text = "&NORRATRA Help ...";
            this.tsmiNORRATRAHelp.Click += new EventHandler(this.OnHelpNORRATRA);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(149, 6);
            // 
            // tsmiHelpAbout
            // 
            this.tsmiHelpAbout.Name = "tsmiHelpAbout";
            this.tsmiHelpAbout.Size = new Size(152, 22);
            this.tsmiHelpAbout.Text = "&About";
            this.tsmiHelpAbout.Click += new EventHandler(this.OnHelpAbout);
            // 
            // DiscoveryShellForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 14F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(710, 514);
            this.Controls.Add(this.toolStripContainer1);
            this.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.mainMenuStrip;
            this.Name = "DiscoveryShellForm";
            this.Text = " Life Science Grid";
            this.WindowState = FormWindowState.Maximized;
            this.FormClosed += new FormClosedEventHandler(this.DiscoveryShellForm_FormClosed);
            this.Shown += new EventHandler(this.DiscoveryShellForm_Shown);
            this.Load += new EventHandler(this.DiscoveryShellForm_Load);
            this.toolStripContainer1.BottomToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.BottomToolStripPanel.PerformLayout();
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.mainStatusStrip.ResumeLayout(false);
            this.mainStatusStrip.PerformLayout();
            this.mainMenuStrip.ResumeLayout(false);
            this.mainMenuStrip.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
