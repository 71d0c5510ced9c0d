// Stand-in for the maker's messaging library (Braroro.Elvovia.TC.Libs.Messaging): an in-memory message broker.
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Libs.Messaging
{
    public interface IMessageBroker
    {
        bool Send(string[] topics, object message);
    }

    public class InMemoryMessageBroker : IMessageBroker
    {
        private readonly Dictionary<string, List<Action<object>>> handlers;

        public InMemoryMessageBroker()
        {
            handlers = new Dictionary<string, List<Action<object>>>();
        }

        public void Subscribe(string topic, Action<object> handler)
        {
            if (!handlers.TryGetValue(topic, out var topicHandlers))
            {
                handlers[topic] = topicHandlers = new List<Action<object>>();
            }
            topicHandlers.Add(handler);
        }

        public bool Send(string[] topics, object message)
        {
            foreach (var topic in topics)
            {
                foreach (var handler in handlers.GetValueOrDefault(topic) ?? new List<Action<object>>())
                {
                    handler(message);
                }
            }
            return true;
        }
    }
}
