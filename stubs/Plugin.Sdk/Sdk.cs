// Stand-in for the maker's plugin SDK (Plugin.Sdk, not published): only the members the plugin calls.
using System;

namespace Plugin.Sdk.Attributes
{
    /// <summary>Marks a class the plugin's start creates and keeps for the plugin's lifetime.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PrecreationAttribute : Attribute
    {
    }
}

namespace Plugin.Sdk.Interfaces
{
    public interface IEventsHandler : IDisposable
    {
    }

    public interface IWorker
    {
    }

    public interface IGeneralConstantsService
    {
        /// <summary>The PIN of the host's user the plugin acts as.</summary>
        string IikoUserPin { get; }
    }
}
