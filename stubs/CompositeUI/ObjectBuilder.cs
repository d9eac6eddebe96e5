// Stand-in for the composite-UI framework's ObjectBuilder: builds objects through a chain of strategies.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;

namespace Microsoft.Practices.ObjectBuilder
{
    public enum BuilderStage
    {
        PreCreation,
        Creation,
        Initialization,
        PostInitialization
    }

    [AttributeUsage(AttributeTargets.Constructor)]
    public class InjectionConstructorAttribute : Attribute
    {
    }

    public interface IBuilderContext
    {
        BuilderStrategy GetNextInChain(BuilderStrategy current);
    }

    public abstract class BuilderStrategy
    {
        /// <summary>Hands the object on to the next strategy of the chain.</summary>
        public virtual object BuildUp(IBuilderContext context, Type typeToBuild, object existing, string idToBuild)
        {
            BuilderStrategy next = context.GetNextInChain(this);
            return next == null ? existing : next.BuildUp(context, typeToBuild, existing, idToBuild);
        }
    }

    public class StrategyList
    {
        private SortedDictionary<BuilderStage, List<BuilderStrategy>> _stages = new SortedDictionary<BuilderStage, List<BuilderStrategy>>();

        public void AddNew<TStrategy>(BuilderStage stage) where TStrategy : BuilderStrategy, new()
        {
            if (!this._stages.ContainsKey(stage))
            {
                this._stages.Add(stage, new List<BuilderStrategy>());
            }
            this._stages[stage].Add(new TStrategy());
        }

        internal List<BuilderStrategy> MakeChain()
        {
            List<BuilderStrategy> chain = new List<BuilderStrategy>();
            foreach (List<BuilderStrategy> strategies in this._stages.Values)
            {
                chain.AddRange(strategies);
            }
            return chain;
        }
    }

    public class Builder
    {
        private StrategyList _strategies = new StrategyList();

        public Builder()
        {
            // Only these two strategies are set up in this stub, so properties marked as service
            // dependencies are never filled, whereas the framework's builder injects them.
            this._strategies.AddNew<CreationStrategy>(BuilderStage.Creation);
            this._strategies.AddNew<WorkItemStrategy>(BuilderStage.PostInitialization);
        }

        public StrategyList Strategies
        {
            get { return this._strategies; }
        }

        internal object BuildUp(WorkItem workItem, Type typeToBuild, object existing, string id)
        {
            BuilderContext context = new BuilderContext(workItem, this._strategies.MakeChain());
            return context.GetNextInChain(null).BuildUp(context, typeToBuild, existing, id);
        }
    }

    internal class BuilderContext : IBuilderContext
    {
        private List<BuilderStrategy> _chain;
        private WorkItem _workItem;

        public BuilderContext(WorkItem workItem, List<BuilderStrategy> chain)
        {
            this._workItem = workItem;
            this._chain = chain;
        }

        public WorkItem WorkItem
        {
            get { return this._workItem; }
        }

        public BuilderStrategy GetNextInChain(BuilderStrategy current)
        {
            int next = current == null ? 0 : this._chain.IndexOf(current) + 1;
            return next < this._chain.Count ? this._chain[next] : null;
        }
    }

    /// <summary>Creates the object through its [InjectionConstructor], handing in the work item and services.</summary>
    internal class CreationStrategy : BuilderStrategy
    {
        public override object BuildUp(IBuilderContext context, Type typeToBuild, object existing, string idToBuild)
        {
            WorkItem workItem = ((BuilderContext)context).WorkItem;
            if (existing == null)
            {
                ConstructorInfo constructor = typeToBuild.GetConstructor(Type.EmptyTypes);
                foreach (ConstructorInfo candidate in typeToBuild.GetConstructors())
                {
                    if (candidate.IsDefined(typeof(InjectionConstructorAttribute), true))
                    {
                        constructor = candidate;
                    }
                }
                ParameterInfo[] parameters = constructor.GetParameters();
                object[] values = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    Type type = parameters[i].ParameterType;
                    // In this stub a service that is not registered is passed in as null, whereas
                    // the framework throws for a required service dependency.
                    values[i] = type.IsInstanceOfType(workItem) ? workItem : workItem.Services.Get(type);
                }
                existing = constructor.Invoke(values);
                if (existing is WorkItem)
                {
                    ((WorkItem)existing).SetParent(workItem);
                }
            }
            return base.BuildUp(context, typeToBuild, existing, idToBuild);
        }
    }

    /// <summary>Joins event subscriptions and publications to the root's topics and registers nested workspaces.</summary>
    internal class WorkItemStrategy : BuilderStrategy
    {
        public override object BuildUp(IBuilderContext context, Type typeToBuild, object existing, string idToBuild)
        {
            WorkItem workItem = ((BuilderContext)context).WorkItem;
            if (existing is WorkItem)
            {
                workItem = (WorkItem)existing;
            }
            Type type = existing.GetType();
            foreach (MethodInfo method in type.GetMethods())
            {
                foreach (EventSubscriptionAttribute subscription in method.GetCustomAttributes(typeof(EventSubscriptionAttribute), true))
                {
                    workItem.EventTopics[subscription.Topic].AddSubscription(existing, method, subscription.Thread);
                }
            }
            foreach (EventInfo eventInfo in type.GetEvents())
            {
                foreach (EventPublicationAttribute publication in eventInfo.GetCustomAttributes(typeof(EventPublicationAttribute), true))
                {
                    workItem.EventTopics[publication.Topic].AddPublication(existing, eventInfo, workItem);
                }
            }
            if (existing is Control)
            {
                this.AddWorkspaces(workItem, (Control)existing);
            }
            return base.BuildUp(context, typeToBuild, existing, idToBuild);
        }

        private void AddWorkspaces(WorkItem workItem, Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                if (control is IWorkspace)
                {
                    workItem.Workspaces.Add((IWorkspace)control, control.Name);
                }
                this.AddWorkspaces(workItem, control);
            }
        }
    }
}
