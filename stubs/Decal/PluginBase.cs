// Stand-in for the Decal plug-in host (see README.md): the host can't be had here, so this holds
// only what the plug-in calls, plus the host's side that loads and unloads it.
namespace Decal.Adapter
{
    using System;
    using Decal.Adapter.Wrappers;

    [AttributeUsage(AttributeTargets.Class)]
    public class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }
    }

    public abstract class PluginBase
    {
        protected CoreManager Core { get; private set; }

        protected PluginHost Host { get; private set; }

        /// <summary>
        /// The folder the plug-in was loaded from.
        /// </summary>
        protected string Path { get; private set; }

        protected abstract void Startup();

        protected abstract void Shutdown();

        /// <summary>
        /// The host's side: hands the plug-in its core, host and folder, then starts it.
        /// </summary>
        public void Load(CoreManager core, PluginHost host, string path)
        {
            this.Core = core;
            this.Host = host;
            this.Path = path;
            this.Startup();
        }

        public void Unload()
        {
            this.Shutdown();
        }
    }
}
