// Stand-in for the composite-UI framework's event broker: topics joining publishers and subscribers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace Microsoft.Practices.CompositeUI.EventBroker
{
    public enum ThreadOption
    {
        Publisher,
        Background,
        UserInterface
    }

    public enum PublicationScope
    {
        Global,
        WorkItem,
        Descendants
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class EventSubscriptionAttribute : Attribute
    {
        private string _topic;
        private ThreadOption _thread = ThreadOption.Publisher;

        public EventSubscriptionAttribute(string topic)
        {
            this._topic = topic;
        }

        public string Topic
        {
            get { return this._topic; }
        }

        public ThreadOption Thread
        {
            get { return this._thread; }
            set { this._thread = value; }
        }
    }

    [AttributeUsage(AttributeTargets.Event, AllowMultiple = true)]
    public class EventPublicationAttribute : Attribute
    {
        private string _topic;

        public EventPublicationAttribute(string topic)
        {
            this._topic = topic;
        }

        public string Topic
        {
            get { return this._topic; }
        }
    }

    public class EventTopic
    {
        private string _name;
        private List<Subscription> _subscriptions = new List<Subscription>();

        internal EventTopic(string name)
        {
            this._name = name;
        }

        public string Name
        {
            get { return this._name; }
        }

        /// <summary>Calls every subscriber of the topic, on the UI thread where it asked for it.</summary>
        public void Fire(object sender, EventArgs e, WorkItem workItem, PublicationScope scope)
        {
            // This stub ignores the workItem and scope arguments and calls every subscriber,
            // whereas the framework limits the subscribers it calls by the publication scope.
            foreach (Subscription subscription in this._subscriptions.ToArray())
            {
                subscription.Invoke(sender, e);
            }
        }

        internal void AddSubscription(object subscriber, MethodInfo handler, ThreadOption thread)
        {
            this._subscriptions.Add(new Subscription(subscriber, handler, thread));
        }

        internal void AddPublication(object publisher, EventInfo eventInfo, WorkItem workItem)
        {
            Publication publication = new Publication(this, workItem);
            eventInfo.AddEventHandler(publisher, Delegate.CreateDelegate(eventInfo.EventHandlerType, publication, typeof(Publication).GetMethod("Fire")));
        }

        private class Publication
        {
            private EventTopic _topic;
            private WorkItem _workItem;

            public Publication(EventTopic topic, WorkItem workItem)
            {
                this._topic = topic;
                this._workItem = workItem;
            }

            public void Fire(object sender, EventArgs e)
            {
                // Always Global in this stub, whereas the framework passes the scope set on the
                // publication.
                this._topic.Fire(sender, e, this._workItem, PublicationScope.Global);
            }
        }

        private class Subscription
        {
            private object _subscriber;
            private MethodInfo _handler;
            private SynchronizationContext _context;

            public Subscription(object subscriber, MethodInfo handler, ThreadOption thread)
            {
                this._subscriber = subscriber;
                this._handler = handler;
                // Background is treated like Publisher in this stub and runs on the firing thread,
                // whereas the framework runs such handlers on a background thread.
                this._context = thread == ThreadOption.UserInterface ? SynchronizationContext.Current : null;
            }

            public void Invoke(object sender, EventArgs e)
            {
                object[] args = new object[] { sender, e };
                if (this._context != null)
                {
                    this._context.Send(new SendOrPostCallback(this.Call), args);
                }
                else
                {
                    this.Call(args);
                }
            }

            private void Call(object args)
            {
                try
                {
                    this._handler.Invoke(this._subscriber, (object[])args);
                }
                catch (TargetInvocationException ex)
                {
                    // In this stub the first failing subscriber ends the firing and later
                    // subscribers are skipped, whereas the framework calls all subscribers and
                    // then throws an EventTopicException that gathers their exceptions.
                    throw ex.InnerException;
                }
            }
        }
    }

    public class EventTopicCollection : IEnumerable<KeyValuePair<string, EventTopic>>
    {
        private Dictionary<string, EventTopic> _topics = new Dictionary<string, EventTopic>();

        public int Count
        {
            get { return this._topics.Count; }
        }

        /// <summary>The topic of that name, made on first use.</summary>
        public EventTopic this[string topic]
        {
            get
            {
                if (!this._topics.ContainsKey(topic))
                {
                    this._topics.Add(topic, new EventTopic(topic));
                }
                return this._topics[topic];
            }
        }

        public IEnumerator<KeyValuePair<string, EventTopic>> GetEnumerator()
        {
            return new List<KeyValuePair<string, EventTopic>>(this._topics).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
