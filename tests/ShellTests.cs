/*
 * Builds the shell form and the sample plug-in's work item under one root WorkItem, as the running
 * program does, and drives them through query-string events, per-user configuration, the
 * Applications menu, export and exit. The constructor runs before every test: it saves the current
 * user with the catalog's first application through the shared NORRATRAUtilities.Instance,
 * registers the module enumerator and job service, creates the shell, runs SampleWorkItem and
 * keeps its view. Several tests read the view's Export document to see the last message it
 * displayed. AcceptDialog and timer_Tick pass the dialog to wait for through _dialogName, _field
 * and _text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Services;
using Microsoft.Practices.ObjectBuilder;
using NORRATRA.Core;
using NORRATRA.Core.CABServices;
using NORRATRA.Shell;
using NORRATRA.Shell.Controls;
using NORRATRA.Shell.Strategies;
using SamplePlugin;
using Xunit;

// WinForms under Mono: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NORRATRA.Tests
{
    /// <summary>The shell and the sample plug-in, joined as the program joins them, for a user of the Sample application.</summary>
    public class ShellTests
    {
        /// <summary>
        /// Root of the work item tree that holds the shell, the services and the sample work item;
        /// the query-string tests rely on the shell's topics reaching the sample view through it.
        /// </summary>
        private WorkItem _root = new WorkItem();
        private DiscoveryShellForm _shell;
        private SampleView _view;
        /// <summary>
        /// Set by AcceptDialog and read by timer_Tick: the form name to wait for, the text box to
        /// fill and the text to put there.
        /// </summary>
        private string _dialogName;
        private string _field;
        private string _text;

        public ShellTests()
        {
            NORRATRAUtilities util = NORRATRAUtilities.Instance();
            NORRATRAUser user = new NORRATRAUser();
            user.LogonID = util.getCurrentUser();
            user.AddApplication(util.getApplications()[0]);
            // Saved before the work item runs, so the current user already has the Sample
            // application when the shell and the plug-in are built.
            util.saveUser(user, user.LogonID);
            this._root.Services.AddNew<NORRATRAModuleEnumerator, IModuleEnumerator>();
            // SampleView's Start job button fetches ILSGJobProgressManagerService from its work
            // item's services, so the job service must be registered.
            this._root.Services.AddNew<NORRATRAJobProgressManagerService, ILSGJobProgressManagerService>();
            this._shell = this._root.Items.AddNew<DiscoveryShellForm>();
            SampleWorkItem workItem = this._root.WorkItems.AddNew<SampleWorkItem>();
            workItem.Run();
            // Keeps the last smart part and casts it, so the work item is expected to hold only
            // the SampleView; any other type throws here.
            foreach (KeyValuePair<string, object> kvp in workItem.SmartParts)
            {
                this._view = (SampleView)kvp.Value;
            }
        }

        /// <summary>
        /// ArgType gives the assembly-qualified name of the argument type, and each ArgProperty
        /// sets one property. The | is expected to split array values, so Arr=aa|bb gives { "aa",
        /// "bb" } and IntArr=1|2 gives { 1, 2 }, and OnSampleMessage records S=hi I=10 Arr=aa,bb
        /// IntArr=1,2. The greeting is an attribute of the exported root, so InnerText is the
        /// message text alone.
        /// </summary>
        [Fact]
        public void QueryString_FiresTypedEventWithArrays_AndDictionaryEvent()
        {
            this._shell.setQueryStringParams(HttpUtility.ParseQueryString("EventTopic.Topic=topic://Sample/Message&EventTopic.Topic.ArgType=SamplePlugin.SampleEventArgs, SamplePlugin&EventTopic.Topic.ArgProperty.S=hi&EventTopic.Topic.ArgProperty.I=10&EventTopic.Topic.ArgProperty.Arr=aa|bb&EventTopic.Topic.ArgProperty.IntArr=1|2"));
            Assert.Equal("S=hi I=10 Arr=aa,bb IntArr=1,2", this._view.Export().DocumentElement.InnerText);
            // DictionaryEventArg.Name=Ann is expected to arrive as Data key Name with value Ann,
            // which OnSampleDictionary formats as Dictionary: Name=Ann. ShowMessage drops messages
            // while the work item is frozen, so both checks need it unfrozen.
            this._shell.setQueryStringParams(HttpUtility.ParseQueryString("EventTopic.Topic=topic://Sample/Dictionary&EventTopic.Topic.DictionaryEventArg.Name=Ann"));
            Assert.Equal("Dictionary: Name=Ann", this._view.Export().DocumentElement.InnerText);
        }

        /// <summary>
        /// Three refusals: an unknown topic, an ArgType that resolves to no type, and a type that
        /// exists but does not derive from EventArgs. Each is matched by a fragment of the
        /// exception message.
        /// </summary>
        [Fact]
        public void QueryString_RejectsUnknownTopicAndArgumentTypes()
        {
            Assert.Contains("can not be found", this.QueryStringError("EventTopic.Topic=topic://Nope"));
            Assert.Contains("not found", this.QueryStringError("EventTopic.Topic=topic://Sample/Message&EventTopic.Topic.ArgType=Nope"));
            Assert.Contains("not derived from EventArgs", this.QueryStringError("EventTopic.Topic=topic://Sample/Message&EventTopic.Topic.ArgType=System.String"));
        }

        [Fact]
        public void ConfigurationStrategy_SetsTheUsersValueOfAConfigurableProperty_AndRefusesAnotherType()
        {
            // The override is added to the user object from NORRATRAUtilities.Instance without
            // saving, so the test relies on the strategy reading that same object.
            NORRATRAUser user = NORRATRAUtilities.Instance().GetUser();
            NORRATRAPluginProperty pp = new NORRATRAPluginProperty();
            pp.Plugin = NORRATRAUtilities.Instance().getPlugins()[0];
            pp.Property = new NORRATRAProperty();
            pp.Property.Name = "Greeting";
            MemoryStream bytes = new MemoryStream();
            // The value is stored as BinaryFormatter bytes; "Bonjour" is serialized as a string to
            // match the string Greeting property.
            new BinaryFormatter().Serialize(bytes, "Bonjour");
            pp.Property.Value = bytes.ToArray();
            user.AddPluginProperty(pp);
            // LastInChain ends the builder chain, so only the configuration strategy acts on the
            // existing view.
            new NORRATRAConfigurationStrategy().BuildUp(new LastInChain(), typeof(SampleView), this._view, null);
            Assert.Equal("Bonjour", this._view.Greeting);
            bytes = new MemoryStream();
            // The stored bytes now hold an ArrayList, which does not match the string property,
            // and the strategy is expected to raise SerializationException.
            new BinaryFormatter().Serialize(bytes, new System.Collections.ArrayList());
            pp.Property.Value = bytes.ToArray();
            Assert.Throws<SerializationException>(delegate { new NORRATRAConfigurationStrategy().BuildUp(new LastInChain(), typeof(SampleView), this._view, null); });
        }

        /// <summary>
        /// ConfigureUI builds the menus, and the shell is shown so Visible reports the real state.
        /// The first entry under tsmiApplications is the Sample application. The handler is called
        /// directly, so Checked is set by hand first: unchecked hides the application's views and
        /// checked shows them again.
        /// </summary>
        [Fact]
        public void ApplicationsMenu_HidesAndShowsTheApplicationsViews()
        {
            this._shell.ConfigureUI(null);
            this._shell.Show();
            ToolStripMenuItem app = (ToolStripMenuItem)((ToolStripMenuItem)this._shell.MainMenuStrip.Items["tsmiApplications"]).DropDownItems[0];
            Assert.True(this._view.Visible);
            app.Checked = false;
            this._shell.OnSelectApplications(app, EventArgs.Empty);
            Assert.False(this._view.Visible);
            app.Checked = true;
            this._shell.OnSelectApplications(app, EventArgs.Empty);
            Assert.True(this._view.Visible);
        }

        /// <summary>
        /// With a selected at the top, MoveUp changes nothing. Each MoveDown swaps it with the next
        /// item, abc to bac to bca, and a further MoveDown at the bottom leaves bca. MoveUp then
        /// gives bac, so the selection follows the moved item.
        /// </summary>
        [Fact]
        public void ListViewUpDown_MovesTheSelectedItemButNotPastEitherEnd()
        {
            ListViewUpDown list = new ListViewUpDown();
            list.CreateControl();
            list.Items.Add("a");
            list.Items.Add("b");
            list.Items.Add("c");
            list.Items[0].Selected = true;
            list.MoveUp();
            Assert.Equal("abc", Order(list));
            list.MoveDown();
            Assert.Equal("bac", Order(list));
            list.MoveDown();
            list.MoveDown();
            Assert.Equal("bca", Order(list));
            list.MoveUp();
            Assert.Equal("bac", Order(list));
        }

        /// <summary>
        /// AcceptDialog starts its timer before OnFileExport because the export dialog blocks until
        /// it is closed; the timer fills txtFile with the temp path and presses OK. The file is
        /// expected to hold a norratra-root whose first plugin element names plugin Sample and view
        /// Sample view, from SampleView.Description, and wraps the view's own sample element.
        /// </summary>
        [Fact]
        public void Export_WritesTheViewsIntoTheChosenFile()
        {
            string file = Path.GetTempFileName();
            this.AcceptDialog("NORRATRAExportDialog", "txtFile", file);
            this._shell.OnFileExport(this, EventArgs.Empty);
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            XmlElement plugin = (XmlElement)doc.DocumentElement.FirstChild;
            Assert.Equal("norratra-root", doc.DocumentElement.LocalName);
            Assert.Equal("Sample", plugin.GetAttribute("plugin"));
            Assert.Equal("Sample view", plugin.GetAttribute("view"));
            Assert.Equal("sample", plugin.FirstChild.LocalName);
        }

        /// <summary>
        /// Exit is expected to write the view's new Greeting to the catalog file, and SavedGreeting
        /// reads it back from disk.
        /// </summary>
        [Fact]
        public void Exit_SavesTheViewsProperties()
        {
            this._shell.Show();
            this._view.Greeting = "Ciao";
            this._shell.OnFileExit(this, EventArgs.Empty);
            Assert.Equal("Ciao", SavedGreeting());
        }

        private static string Order(ListView list)
        {
            string order = string.Empty;
            foreach (ListViewItem item in list.Items)
            {
                order = order + item.Text;
            }
            return order;
        }

        /// <summary>
        /// A new NORRATRAUtilities on host/NORRATRA.xml under the application base folder reads the
        /// file itself, so the value must have been written there. The Greeting override of plugin
        /// Id 1 is unpacked with BinaryFormatter and gives Ciao after Exit.
        /// </summary>
        private static string SavedGreeting()
        {
            NORRATRAUser user = new NORRATRAUtilities(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "host/NORRATRA.xml")).GetUser();
            return (string)new BinaryFormatter().Deserialize(new MemoryStream(user.GetPluginProperty(1, "Greeting").Property.Value));
        }

        /// <summary>
        /// Returns the message of whatever the shell throws for the query, or null when it accepts
        /// it.
        /// </summary>
        private string QueryStringError(string query)
        {
            try
            {
                this._shell.setQueryStringParams(HttpUtility.ParseQueryString(query));
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return null;
        }

        // Fills a text box of the dialog once it is shown, and presses its OK button.
        private void AcceptDialog(string dialogName, string field, string text)
        {
            this._dialogName = dialogName;
            this._field = field;
            this._text = text;
            // A WinForms timer ticks on the UI thread, so it keeps firing while a modal dialog's
            // message loop runs; it checks every 100 ms until the dialog appears.
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += new EventHandler(this.timer_Tick);
            timer.Start();
        }

        /// <summary>
        /// OpenForms is searched by form Name and gives null until the dialog is open. The timer is
        /// stopped first so a later tick cannot fill the field and press OK twice. Find searches
        /// all nested controls, and [0] throws if the field or btnOK is absent.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            Form dialog = Application.OpenForms[this._dialogName];
            if (dialog != null)
            {
                ((Timer)sender).Stop();
                dialog.Controls.Find(this._field, true)[0].Text = this._text;
                ((Button)dialog.Controls.Find("btnOK", true)[0]).PerformClick();
            }
        }

        /// <summary>
        /// Builder context whose chain ends at once: GetNextInChain returns null, so a strategy's
        /// BuildUp has no successor to call and finishes with the object it was given.
        /// </summary>
        private class LastInChain : IBuilderContext
        {
            public BuilderStrategy GetNextInChain(BuilderStrategy current)
            {
                return null;
            }
        }
    }
}
