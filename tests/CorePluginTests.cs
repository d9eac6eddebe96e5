/*
 * Exercises core plug-in plumbing: turning a user's plugins into modules, the job progress
 * service, NORRATRAWorkItem showing and hiding its views, and configured menu items that publish
 * an event topic. The class is itself an ILSGJobCancelCallback: the job test starts a job with
 * this as callback and stores its monitor in _monitor, which Run later completes, so the monitor
 * must be stored before any cancel runs. xUnit makes a new instance for every test, so _statuses
 * starts empty in each.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Configuration;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.WinForms;
using NORRATRA.Core;
using NORRATRA.Core.CABServices;
using Xunit;

namespace NORRATRA.Tests
{
    public class CorePluginTests : ILSGJobCancelCallback
    {
        /// <summary>
        /// ActiveStatus values in the order the service raised them; the job test compares the
        /// whole sequence.
        /// </summary>
        private List<bool> _statuses = new List<bool>();
        private ILSGJobProgressMonitor _monitor;

        /// <summary>
        /// Plugins 1 and 2 come through the application, 3 and 1 as private plugins. Plugin 1
        /// appears twice, so the expected count is three modules, not four.
        /// </summary>
        [Fact]
        public void ModulesAreUserPluginsOnce()
        {
            NORRATRAPlugin[] p = new NORRATRAPlugin[] { new NORRATRAPlugin(), new NORRATRAPlugin(), new NORRATRAPlugin() };
            for (int i = 0; i < 3; i++)
                p[i].Id = i + 1;
            NORRATRAUser user = new NORRATRAUser();
            user.Applications = new NORRATRAApplication[] { new NORRATRAApplication() };
            user.Applications[0].Plugins = new NORRATRAPlugin[] { p[0], p[1] };
            user.Plugins = new NORRATRAPlugin[] { p[2], p[0] };
            string file = Path.GetTempFileName();
            // GetTempFileName leaves an empty file; writing an empty catalog root gives
            // NORRATRAUtilities a catalog with no users to start from.
            File.WriteAllText(file, "<NORRATRACatalog/>");
            NORRATRAUtilities util = new NORRATRAUtilities(file);
            util.saveUser(user, Environment.UserName);

            IModuleInfo[] modules = new NORRATRAModuleEnumerator(util).EnumerateModules();
            File.Delete(file);

            Assert.Equal(3, modules.Length);
        }

        /// <summary>
        /// Job a belongs to this test object with this as cancel callback; job b belongs to another
        /// object and has no callback. The service is expected to report true once when work begins
        /// and false only when no job is left, not once per job.
        /// </summary>
        [Fact]
        public void JobsChangeActiveStatusAndCancel()
        {
            NORRATRAJobProgressManagerService service = new NORRATRAJobProgressManagerService();
            service.ActiveStatusChanged += new EventHandler<NORRATRAJobProgressActiveStatusEventArgs>(this.OnActiveStatusChanged);
            this._monitor = service.StartJob(this, "a", this);
            ILSGJobProgressMonitor other = service.StartJob(new object(), "b", null);

            // Only this owner's monitors are listed, so b is untouched. Each is marked canceled
            // and then its callback runs, which here calls Done on a's monitor.
            foreach (ILSGJobProgressMonitor m in service.ActiveMonitors(this))
            {
                m.Canceled = true;
                m.JobCancelCallback.Run();
            }

            Assert.Empty(service.ActiveMonitors(this));
            // b still runs after a finishes, so there is no false yet; it comes only when
            // other.Done ends the last job.
            Assert.Equal(new bool[] { true }, this._statuses.ToArray());
            other.Done();
            Assert.Equal(new bool[] { true, false }, this._statuses.ToArray());
        }

        /// <summary>
        /// The deck must be named layoutWorkspace because ViewWorkItem looks its workspace up by
        /// that name. The form is shown because a control on a hidden form reads Visible as false.
        /// Run followed by one Show is expected to count as two activations, and ShowAnother adds a
        /// second view to the deck.
        /// </summary>
        [Fact]
        public void WorkItemShowsHidesAndShowsAnother()
        {
            WorkItem root = new WorkItem();
            Form form = new Form();
            DeckWorkspace deck = new DeckWorkspace();
            deck.Name = "layoutWorkspace";
            form.Controls.Add(deck);
            form.Show();
            root.Workspaces.Add(deck);
            ViewWorkItem wi = root.WorkItems.AddNew<ViewWorkItem>();
            wi.Run();

            wi.Hide();
            Assert.False(deck.Controls[0].Visible);
            wi.Show();
            Assert.True(deck.Controls[0].Visible);
            Assert.Equal(2, wi.NumActivations);
            wi.ShowAnother();
            Assert.Equal(2, deck.Controls.Count);
            form.Close();
        }

        [Fact]
        public void ConfiguredMenuItemFiresItsTopic()
        {
            WorkItem root = new WorkItem();
            Subscriber subscriber = root.Items.AddNew<Subscriber>();
            ToolStripMenuItem applications = new ToolStripMenuItem();
            root.UIExtensionSites.RegisterSite(UIExtensionConstants.APPLICATIONS, applications);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<x><add site='Applications' label='Go' topic='topic://test/Go'/></x>");

            UIElementBuilder.LoadFromConfig(root, doc.DocumentElement);
            applications.DropDownItems[0].PerformClick();

            Assert.IsType<DictionaryEventArgs>(subscriber.Received);
        }

        private void OnActiveStatusChanged(object sender, NORRATRAJobProgressActiveStatusEventArgs e)
        {
            this._statuses.Add(e.ActiveStatus);
        }

        /// <summary>
        /// Cancel callback for job a: it ends the job through the monitor saved when the job
        /// started, which leaves ActiveMonitors(this) empty.
        /// </summary>
        public void Run()
        {
            this._monitor.Done();
        }

        /// <summary>
        /// Work item whose run shows one plain UserControl in layoutWorkspace, giving the deck the
        /// first control that Hide and Show toggle.
        /// </summary>
        public class ViewWorkItem : NORRATRAWorkItem
        {
            protected override void OnRunStarted()
            {
                UserControl view = new UserControl();
                this.Items.Add(view);
                this.Workspaces["layoutWorkspace"].Show(view);
                base.OnRunStarted();
            }
        }

        public class Subscriber
        {
            public EventArgs Received;

            [EventSubscription("topic://test/Go")]
            public void OnGo(object sender, EventArgs e)
            {
                this.Received = e;
            }
        }
    }
}
