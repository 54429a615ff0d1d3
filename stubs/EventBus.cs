// Replacement for the EventBus library (namespaces EventBus and EventBus.Events), which no package
// registry serves: an in-process bus whose registered objects receive, through their [EventSubscriber]
// methods, each posted event whose type fits the method's one parameter. Post(event) runs the handlers
// at once on the caller's thread; Post(event, delay) runs them after the delay on a pool thread. The
// program's handlers move to the UI thread themselves.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace EventBus
{
    [AttributeUsage(AttributeTargets.Method)]
    public class EventSubscriberAttribute : Attribute
    {
    }

    public class SimpleEventBus
    {
        private static readonly SimpleEventBus DefaultEventBus = new SimpleEventBus();

        // Registered objects with their subscriber methods, in registration order; held strongly.
        private readonly List<KeyValuePair<object, MethodInfo[]>> _subscribers = new List<KeyValuePair<object, MethodInfo[]>>();

        public static SimpleEventBus GetDefaultEventBus()
        {
            return DefaultEventBus;
        }

        /// <summary>Registering an object again changes nothing.</summary>
        public void Register(object subscriber)
        {
            var methods = subscriber.GetType()
                .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.IsDefined(typeof(EventSubscriberAttribute), true) && m.GetParameters().Length == 1)
                .ToArray();
            lock (_subscribers)
            {
                if (_subscribers.All(s => !ReferenceEquals(s.Key, subscriber)))
                {
                    _subscribers.Add(new KeyValuePair<object, MethodInfo[]>(subscriber, methods));
                }
            }
        }

        public void Unregister(object subscriber)
        {
            lock (_subscribers)
            {
                _subscribers.RemoveAll(s => ReferenceEquals(s.Key, subscriber));
            }
        }

        public void Post(object eventObject)
        {
            KeyValuePair<object, MethodInfo[]>[] subscribers;
            lock (_subscribers)
            {
                subscribers = _subscribers.ToArray();
            }
            var eventType = eventObject.GetType();
            foreach (var subscriber in subscribers)
            {
                foreach (var method in subscriber.Value)
                {
                    if (method.GetParameters()[0].ParameterType.IsAssignableFrom(eventType))
                    {
                        method.Invoke(subscriber.Key, BindingFlags.DoNotWrapExceptions, null, new[] { eventObject }, null);
                    }
                }
            }
        }

        public void Post(object eventObject, TimeSpan delay)
        {
            Task.Delay(delay).ContinueWith(_ => Post(eventObject), TaskScheduler.Default);
        }
    }
}

namespace EventBus.Events
{
    // The program imports this namespace but names nothing in it; this type only makes it exist.
    internal static class NamespaceMarker
    {
    }
}
