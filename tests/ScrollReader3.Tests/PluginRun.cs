/*
 * Drives the plug-in for the tests. All tests share the Files folder, which each run wipes, and
 * the static Service.Views list, from which each run takes the newest view. For that reason this
 * attribute stops them from running in parallel. Dispose removes only the temp plug-in folder and
 * leaves Files for a keepFiles run.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ScrollReader3.Tests
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;
    using Decal.Adapter;
    using Decal.Adapter.Wrappers;
    using VirindiViewService;
    using VirindiViewService.Controls;

    /// <summary>
    /// Plays the host for one test: the example's world, the plug-in loaded through the stand-in
    /// host from a fresh folder, and the user's hand on the view. The files the plug-in writes
    /// start empty unless kept.
    /// </summary>
    internal class PluginRun : IDisposable
    {
        public static readonly string Files = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Decal Plugins/ScrollReader3";

        public PluginRun(Action<CoreManager> setUp = null, bool login = true, bool keepFiles = false)
        {
            if (!keepFiles && Directory.Exists(PluginRun.Files))
            {
                Directory.Delete(PluginRun.Files, true);
            }
            this.Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(this.Folder);
            this.Core = CoreManager.Load("world.xml");
            // setUp runs before the host and plug-in exist, so the skills or pack it changes are
            // what the plug-in finds.
            setUp?.Invoke(this.Core);
            this.Host = new PluginHost(this.Core);
            this.Plugin = new PluginCore();
            this.Plugin.Load(this.Core, this.Host, this.Folder);
            // HudView adds itself to Service.Views when built, so the last entry is the view that
            // Load just made.
            this.View = Service.Views[Service.Views.Count - 1];
            if (login)
            {
                this.Core.CharacterFilter.CompleteLogin();
            }
        }

        public CoreManager Core { get; private set; }

        public PluginHost Host { get; private set; }

        public PluginCore Plugin { get; private set; }

        public HudView View { get; private set; }

        public string Folder { get; private set; }

        public string Status
        {
            get { return ((HudStaticText) this.View["txtStatus"]).Text; }
        }

        public void Click(string name)
        {
            this.View[name].RaiseMouseEvent(ControlMouseEventArgs.MouseEventType.MouseHit);
        }

        /// <summary>
        /// Setting the opposite state first means the hit toggles the box to on and raises Change
        /// even when the box was already on.
        /// </summary>
        public void Tick(string name, bool on)
        {
            HudCheckBox box = (HudCheckBox) this.View[name];
            box.Checked = !on;
            box.RaiseMouseEvent(ControlMouseEventArgs.MouseEventType.MouseHit);
        }

        public bool Said(string text)
        {
            return this.Host.Actions.Calls.Contains("[ScrollReader3] " + text);
        }

        /// <summary>
        /// Runs the client's message loop for ms milliseconds, so the buy timer ticks.
        /// </summary>
        public void Wait(int ms)
        {
            // DoEvents lets queued timer messages run, and the 10 ms sleep stops the loop from
            // spinning, giving about 260 passes for 2600 ms.
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            // Unload runs only while the view is still listed, because a test that unloaded itself
            // has already taken the view off.
            if (Service.Views.Contains(this.View))
            {
                this.Plugin.Unload();
            }
            Directory.Delete(this.Folder, true);
        }
    }
}
