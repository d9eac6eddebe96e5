// Stand-in for the composite-UI framework's WorkItem, its collections and ModuleInit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.ObjectBuilder;

namespace Microsoft.Practices.CompositeUI
{
    public class WorkItem
    {
        private Builder _builder = new Builder();
        private WorkItem _parent;
        private ServiceCollection _services;
        private ManagedObjectCollection<object> _items;
        private ManagedObjectCollection<WorkItem> _workItems;
        private ManagedObjectCollection<IWorkspace> _workspaces;
        private EventTopicCollection _eventTopics = new EventTopicCollection();
        private UIExtensionSiteCollection _uiExtensionSites = new UIExtensionSiteCollection();

        public event EventHandler RunStarted;

        public WorkItem()
        {
            this.SetParent(null);
        }

        public WorkItem Parent
        {
            get { return this._parent; }
        }

        public WorkItem RootWorkItem
        {
            get { return this._parent == null ? this : this._parent.RootWorkItem; }
        }

        public ServiceCollection Services
        {
            get { return this._services; }
        }

        public ManagedObjectCollection<object> Items
        {
            get { return this._items; }
        }

        /// <summary>The items that are controls.</summary>
        public ManagedObjectCollection<object> SmartParts
        {
            get
            {
                ManagedObjectCollection<object> smartParts = new ManagedObjectCollection<object>(this, null);
                foreach (KeyValuePair<string, object> item in this._items)
                {
                    // This stub counts any Control as a smart part, whereas the framework counts
                    // objects marked with its SmartPart attribute.
                    if (item.Value is Control)
                    {
                        smartParts.Add(item.Value, item.Key);
                    }
                }
                return smartParts;
            }
        }

        public ManagedObjectCollection<WorkItem> WorkItems
        {
            get { return this._workItems; }
        }

        public ManagedObjectCollection<IWorkspace> Workspaces
        {
            get { return this._workspaces; }
        }

        public EventTopicCollection EventTopics
        {
            get { return this.RootWorkItem._eventTopics; }
        }

        public UIExtensionSiteCollection UIExtensionSites
        {
            get { return this.RootWorkItem._uiExtensionSites; }
        }

        internal Builder Builder
        {
            get { return this._parent == null ? this._builder : this._parent.Builder; }
        }

        internal void InitializeRootWorkItem(Builder builder)
        {
            this._builder = builder;
        }

        internal void SetParent(WorkItem parent)
        {
            this._parent = parent;
            this._services = new ServiceCollection(this, parent == null ? null : parent.Services);
            this._items = new ManagedObjectCollection<object>(this, parent == null ? null : parent.Items);
            this._workItems = new ManagedObjectCollection<WorkItem>(this, null);
            this._workspaces = new ManagedObjectCollection<IWorkspace>(this, parent == null ? null : parent.Workspaces);
        }

        public void Run()
        {
            this.OnRunStarted();
        }

        protected virtual void OnRunStarted()
        {
            if (this.RunStarted != null)
            {
                this.RunStarted(this, EventArgs.Empty);
            }
        }
    }

    public class ManagedObjectCollection<TItem> : IEnumerable<KeyValuePair<string, TItem>>
    {
        private Dictionary<string, TItem> _items = new Dictionary<string, TItem>();
        private ManagedObjectCollection<TItem> _parent;
        private WorkItem _workItem;

        internal ManagedObjectCollection(WorkItem workItem, ManagedObjectCollection<TItem> parent)
        {
            this._workItem = workItem;
            this._parent = parent;
        }

        public int Count
        {
            get { return this._items.Count; }
        }

        /// <summary>The item of that id here, else in the parent work item's collection.</summary>
        public TItem this[string id]
        {
            get
            {
                TItem item;
                if (this._items.TryGetValue(id, out item) || this._parent == null)
                {
                    return item;
                }
                return this._parent[id];
            }
        }

        public TTypeToBuild AddNew<TTypeToBuild>() where TTypeToBuild : TItem
        {
            return (TTypeToBuild)(object)this.AddNew(typeof(TTypeToBuild));
        }

        /// <summary>Builds an object of that type in the work item and adds it.</summary>
        public TItem AddNew(Type typeToBuild)
        {
            string id = Guid.NewGuid().ToString();
            TItem item = (TItem)this._workItem.Builder.BuildUp(this._workItem, typeToBuild, null, id);
            this.Add(item, id);
            return item;
        }

        public void Add(TItem item)
        {
            Control control = item as Control;
            this.Add(item, control != null && control.Name.Length > 0 ? control.Name : Guid.NewGuid().ToString());
        }

        public void Add(TItem item, string id)
        {
            // In this stub a repeated id overwrites the earlier item, whereas the framework
            // throws. Items added here also skip the builder, which the framework runs on them.
            this._items[id] = item;
        }

        public bool ContainsObject(TItem item)
        {
            return this._items.ContainsValue(item);
        }

        public IEnumerator<KeyValuePair<string, TItem>> GetEnumerator()
        {
            return new List<KeyValuePair<string, TItem>>(this._items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    public class ServiceCollection
    {
        private Dictionary<Type, object> _services = new Dictionary<Type, object>();
        private ServiceCollection _parent;
        private WorkItem _workItem;

        internal ServiceCollection(WorkItem workItem, ServiceCollection parent)
        {
            this._workItem = workItem;
            this._parent = parent;
        }

        public TService AddNew<TService, TRegisterAs>() where TService : TRegisterAs
        {
            TService service = (TService)this._workItem.Builder.BuildUp(this._workItem, typeof(TService), null, null);
            this._services[typeof(TRegisterAs)] = service;
            return service;
        }

        public void Add<TService>(TService service)
        {
            // In this stub a second service registered as the same type replaces the first,
            // whereas the framework throws.
            this._services[typeof(TService)] = service;
        }

        public TService Get<TService>()
        {
            return (TService)this.Get(typeof(TService));
        }

        /// <summary>The service registered as that type here, else in the parent work item, else null.</summary>
        public object Get(Type serviceType)
        {
            object service;
            if (this._services.TryGetValue(serviceType, out service) || this._parent == null)
            {
                return service;
            }
            return this._parent.Get(serviceType);
        }

        public void Remove(Type serviceType)
        {
            this._services.Remove(serviceType);
        }
    }

    public class UIExtensionSiteCollection
    {
        private Dictionary<string, UIExtensionSite> _sites = new Dictionary<string, UIExtensionSite>();

        public UIExtensionSite this[string siteName]
        {
            get { return this._sites[siteName]; }
        }

        public void RegisterSite(string siteName, object site)
        {
            this._sites[siteName] = new UIExtensionSite(site);
        }
    }

    public class UIExtensionSite
    {
        private object _site;

        internal UIExtensionSite(object site)
        {
            this._site = site;
        }

        /// <summary>Adds the item to the menu item's drop-down, or to the item collection, of the site.</summary>
        public TElement Add<TElement>(TElement element) where TElement : ToolStripItem
        {
            if (this._site is ToolStripMenuItem)
            {
                ((ToolStripMenuItem)this._site).DropDownItems.Add(element);
            }
            else
            {
                ((ToolStripItemCollection)this._site).Add(element);
            }
            return element;
        }
    }

    public abstract class ModuleInit
    {
        public virtual void Load()
        {
        }
    }
}
