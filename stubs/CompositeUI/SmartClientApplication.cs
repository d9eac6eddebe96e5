// Stand-in for the smart-client library's application class: builds the root work item and the shell, loads the modules.
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Configuration;
using Microsoft.Practices.CompositeUI.Services;
using Microsoft.Practices.ObjectBuilder;

namespace Microsoft.Practices.SmartClient.Library
{
    public abstract class SmartClientApplication<TWorkItem, TShell>
        where TWorkItem : WorkItem, new()
        where TShell : Form
    {
        private TWorkItem _rootWorkItem;
        private TShell _shell;

        public TWorkItem RootWorkItem
        {
            get { return this._rootWorkItem; }
        }

        public TShell Shell
        {
            get { return this._shell; }
        }

        public void Run()
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(this.OnUnhandledException);
            Builder builder = new Builder();
            this.AddBuilderStrategies(builder);
            this._rootWorkItem = new TWorkItem();
            this._rootWorkItem.InitializeRootWorkItem(builder);
            this.AddServices();
            this._rootWorkItem.Services.Get<IAuthenticationService>().Authenticate();
            this._shell = this._rootWorkItem.Items.AddNew<TShell>();
            this.AfterShellCreated();
            this.LoadModules();
            this._rootWorkItem.Run();
            Application.Run(this._shell);
        }

        public virtual void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }

        protected virtual void AddBuilderStrategies(Builder builder)
        {
        }

        protected virtual void AddServices()
        {
            // The default module enumerator in this stub lists no modules, whereas the framework's
            // default reads a module catalog file.
            DefaultServices defaults = new DefaultServices();
            this._rootWorkItem.Services.Add<IModuleEnumerator>(defaults);
            this._rootWorkItem.Services.Add<IAuthenticationService>(defaults);
            this._rootWorkItem.Services.Add<IWorkItemTypeCatalogService>(defaults);
        }

        protected virtual void AfterShellCreated()
        {
        }

        private void LoadModules()
        {
            foreach (IModuleInfo module in this._rootWorkItem.Services.Get<IModuleEnumerator>().EnumerateModules())
            {
                Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, module.AssemblyFile));
                foreach (Type type in assembly.GetTypes())
                {
                    // Only Load is called in this stub, whereas the framework's loader also calls
                    // AddServices first and orders modules by their declared dependencies.
                    if (type.IsSubclassOf(typeof(ModuleInit)) && !type.IsAbstract)
                    {
                        ((ModuleInit)this._rootWorkItem.Items.AddNew(type)).Load();
                    }
                }
            }
        }
    }
}
