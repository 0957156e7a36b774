// Stand-in for the agent framework's plug-in annotations, agent interface and event types.
using System;

namespace Torritix.Client.Framework.Common.Annotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        public PluginAttribute(string id, string name) { Id = id; Name = name; }
        public string Id { get; }
        public string Name { get; }
        public string Version { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DescriptorAttribute : Attribute
    {
        public string Description { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PublisherAttribute : Attribute
    {
        public string Name { get; set; }
        public string Website { get; set; }
        public string Support { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PublishedInterfaceAttribute : Attribute
    {
        public PublishedInterfaceAttribute(Type publishedInterface) { PublishedInterface = publishedInterface; }
        public Type PublishedInterface { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class PluginRequiresAttribute : Attribute
    {
        public string Id { get; set; }
        public string Version { get; set; }
    }
}

namespace Torritix.Client.Framework.Common
{
    /// <summary>Arguments of a named agent event, such as a due scheduler job.</summary>
    public class EventManagerArgs : EventArgs
    {
        public string EventName { get; set; }
    }

    public class AgentPluginInfo
    {
        public string PluginName { get; set; }
        public Guid PluginGuid { get; set; }
        public string PluginVersion { get; set; }
        public string PluginDescription { get; set; }
        public string PluginApiVersion { get; set; }
    }
}

namespace Torritix.Client.Framework.Interfaces
{
    using Torritix.Client.Framework.Common;

    public delegate void EventManagerHandler(object sender, EventManagerArgs e);

    /// <summary>The agent that hosts the plug-in.</summary>
    public interface IAgent
    {
        void RegisterForEvent(string eventName, EventManagerHandler handler);

        void UnregisterForEvent(string eventName, EventManagerHandler handler);
    }
}
