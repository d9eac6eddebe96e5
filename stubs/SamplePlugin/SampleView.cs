// Stand-in plug-in for other teams' plug-ins: the sample view in layoutWorkspace.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.ObjectBuilder;
using NORRATRA.Core;

namespace SamplePlugin
{
    public class SampleView : UserControl, ISmartPartInfoProvider, ILSGExportable
    {
        private WorkItem _workItem;
        private string _greeting;
        private string _lastMessage = string.Empty;

        private Label lblGreeting;
        private FlowLayoutPanel pnlButtons;
        private Button btnLog;
        private Button btnJob;
        private Button btnDialog;
        private TextBox txtMessages;

        [InjectionConstructor]
        public SampleView(WorkItem workItem)
        {
            this._workItem = workItem;
            this.InitializeComponent();
            this.HookMouseUp(this);
        }

        [EventPublication("topic://NORRATRA/OnSmartPartRightClicked")]
        public event EventHandler<SmartPartRightClickedEventArgs> SmartPartRightClicked;

        [EventPublication("topic://NORRATRA/Core/Log")]
        public event EventHandler<LoggingEventArgs> Log;

        [NORRATRAConfigurableProperty(UserOverridable = true)]
        public string Greeting
        {
            get { return this._greeting; }
            set
            {
                this._greeting = value;
                this.lblGreeting.Text = value;
            }
        }

        public string Description
        {
            get { return "Sample view"; }
        }

        public XmlDocument Export()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("sample");
            root.SetAttribute("greeting", this._greeting);
            XmlElement message = doc.CreateElement("message");
            message.InnerText = this._lastMessage;
            root.AppendChild(message);
            doc.AppendChild(root);
            return doc;
        }

        [EventSubscription("topic://Sample/Message", Thread = ThreadOption.UserInterface)]
        public void OnSampleMessage(object sender, SampleEventArgs e)
        {
            this.ShowMessage("S=" + e.S + " I=" + e.I + " Arr=" + string.Join(",", e.Arr) + " IntArr=" + string.Join(",", e.IntArr));
        }

        [EventSubscription("topic://Sample/Dictionary", Thread = ThreadOption.UserInterface)]
        public void OnSampleDictionary(object sender, DictionaryEventArgs e)
        {
            string text = "Dictionary:";
            foreach (KeyValuePair<string, object> kvp in e.Data)
            {
                text = text + " " + kvp.Key + "=" + kvp.Value;
            }
            this.ShowMessage(text);
        }

        private void ShowMessage(string text)
        {
            if (((NORRATRAWorkItem)this._workItem).Frozen)
                return;

            this._lastMessage = text;
            this.txtMessages.AppendText(text + Environment.NewLine);
        }

        private void HookMouseUp(Control c)
        {
            c.MouseUp += new MouseEventHandler(this.Control_MouseUp);
            foreach (Control child in c.Controls)
            {
                this.HookMouseUp(child);
            }
        }

        private void Control_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right || this.SmartPartRightClicked == null)
                return;

            SmartPartRightClickedEventArgs args = new SmartPartRightClickedEventArgs();
            args.SmartPart = this;
            args.Position = this.PointToClient(((Control)sender).PointToScreen(e.Location));
            this.SmartPartRightClicked(this, args);
        }

        private void btnLog_Click(object sender, EventArgs e)
        {
            if (this.Log == null)
                return;

            LoggingEventArgs args = new LoggingEventArgs();
            args.AssemblyName = this.GetType().Assembly.FullName;
            args.Message = "Sample view: " + this._greeting;
            args.LogType = NORRATRALogType.INFO;
            this.Log(this, args);
        }

        private void btnJob_Click(object sender, EventArgs e)
        {
            SampleJob job = new SampleJob();
            job.Monitor = this._workItem.Services.Get<ILSGJobProgressManagerService>().StartJob(this, "Sample job", job);
            Thread thread = new Thread(new ThreadStart(job.Work));
            thread.IsBackground = true;
            thread.Start();
        }

        private void btnDialog_Click(object sender, EventArgs e)
        {
            this._workItem.Workspaces["DialogWorkspace"].Show(new SampleDialogPart());
        }

        private void InitializeComponent()
        {
            this.lblGreeting = new Label();
            this.pnlButtons = new FlowLayoutPanel();
            this.btnLog = new Button();
            this.btnJob = new Button();
            this.btnDialog = new Button();
            this.txtMessages = new TextBox();
            this.SuspendLayout();
            this.lblGreeting.Dock = DockStyle.Top;
            this.lblGreeting.Name = "lblGreeting";
            this.btnLog.Text = "Log";
            this.btnLog.Click += new EventHandler(this.btnLog_Click);
            this.btnJob.Text = "Start job";
            this.btnJob.Click += new EventHandler(this.btnJob_Click);
            this.btnDialog.Text = "Dialog";
            this.btnDialog.Click += new EventHandler(this.btnDialog_Click);
            this.pnlButtons.Controls.Add(this.btnLog);
            this.pnlButtons.Controls.Add(this.btnJob);
            this.pnlButtons.Controls.Add(this.btnDialog);
            this.pnlButtons.Dock = DockStyle.Top;
            this.pnlButtons.Height = 32;
            this.txtMessages.Dock = DockStyle.Fill;
            this.txtMessages.Multiline = true;
            this.txtMessages.ReadOnly = true;
            this.txtMessages.ContextMenu = new ContextMenu();
            this.txtMessages.ScrollBars = ScrollBars.Vertical;
            this.Controls.Add(this.txtMessages);
            this.Controls.Add(this.pnlButtons);
            this.Controls.Add(this.lblGreeting);
            this.Name = "SampleView";
            this.Size = new Size(400, 300);
            this.ResumeLayout(false);
        }
    }
}
