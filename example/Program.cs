namespace Example
{
    using System;
    using System.Threading;
    using System.Windows.Forms;
    using Decal.Adapter;
    using Decal.Adapter.Wrappers;
    using ScrollReader3;
    using VirindiViewService;
    using VirindiViewService.Controls;
    
    /// <summary>
    /// Plays the host's part: loads the world file into the Decal stand-in, loads the plug-in
    /// through it, and reads host events from standard input, one a line (see README.md).
    /// Windows Forms messages are pumped between lines, so the plug-in's timer ticks.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // A relative name such as world.xml is looked for in the current directory, not beside
            // the program.
            CoreManager core = CoreManager.Load(args.Length > 0 ? args[0] : "world.xml");
            PluginCore plugin = new PluginCore();
            // The plug-in's Path is this program's folder, so files it opens relative to Path are
            // found beside the executable.
            plugin.Load(core, new PluginHost(core), AppDomain.CurrentDomain.BaseDirectory);
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // For example, "learned x" makes int.Parse throw; the exception is printed below
                // and the next line is still read.
                try
                {
                    Program.Run(core, line.Trim());
                }
                catch (Exception e)
                {
                    Console.WriteLine("The plug-in threw: " + e);
                }
                Application.DoEvents();
            }
            plugin.Unload();
        }
    
        private static void Run(CoreManager core, string line)
        {
            // For "tick chkA on", word is "tick" and rest is "chkA on"; an empty line gives an
            // empty word and reaches the default case.
            string word = line.Split(' ')[0];
            string rest = line.Substring(word.Length).Trim();
            switch (word)
            {
                case "login":
                    core.CharacterFilter.CompleteLogin();
                    break;
                case "logoff":
                    core.CharacterFilter.LogOff();
                    break;
                case "click":
                    Service.Views[0][rest].RaiseMouseEvent(ControlMouseEventArgs.MouseEventType.MouseHit);
                    break;
                case "tick":
                    // A hit toggles the box, so it is first set the other way.
                    string[] parts = rest.Split(' ');
                    // With "tick chkA on", Checked is set to false and the hit then turns it on; a
                    // missing second word throws IndexOutOfRangeException, and a control of
                    // another kind fails the cast.
                    HudCheckBox box = (HudCheckBox) Service.Views[0][parts[0]];
                    box.Checked = parts[1] != "on";
                    box.RaiseMouseEvent(ControlMouseEventArgs.MouseEventType.MouseHit);
                    break;
                case "type":
                    Console.WriteLine(core.TypeText(rest) ? "(eaten by the plug-in)" : "(passed to the game)");
                    break;
                case "chat":
                    Console.WriteLine(core.WriteChat(rest) ? "(eaten by the plug-in)" : "(shown in the chat box)");
                    break;
                case "learned":
                    core.CharacterFilter.LearnSpell(int.Parse(rest));
                    break;
                case "vendor":
                    core.WorldFilter.OpenVendorById(int.Parse(rest));
                    break;
                case "wait":
                    // Unlike a single Thread.Sleep, this keeps pumping messages every 10 ms, so
                    // the plug-in's timer can fire during "wait 500".
                    DateTime end = DateTime.Now.AddMilliseconds(int.Parse(rest));
                    while (DateTime.Now < end)
                    {
                        Application.DoEvents();
                        Thread.Sleep(10);
                    }
                    break;
                case "view":
                    Program.PrintView(Service.Views[0]);
                    break;
                default:
                    Console.WriteLine("Unknown event: " + line);
                    break;
            }
        }
    
        private static void PrintView(HudView view)
        {
            // The casts assume txtStatus is static text and lstNeed is a list; another kind
            // throws, and Main reports it.
            Console.WriteLine("Status: " + ((HudStaticText) view["txtStatus"]).Text);
            foreach (HudControl control in view.Controls)
            {
                if (control is HudCheckBox)
                {
                    Console.WriteLine("{0}: {1}", control.Name, ((HudCheckBox) control).Checked ? "on" : "off");
                }
            }
            HudList list = (HudList) view["lstNeed"];
            for (int i = 0; i < list.RowCount; i++)
            {
                // Column 0 of each row must be a picture box and column 1 static text.
                Console.WriteLine("lstNeed: icon {0}, {1}", ((HudPictureBox) list[i][0]).Image.PortalImageId, ((HudStaticText) list[i][1]).Text);
            }
        }
    }
}
