// Stand-in for the Decal plug-in host (see README.md): does no game logic. Each action the
// plug-in asks of the game is recorded in order and printed as the game receives it.
namespace Decal.Adapter.Wrappers
{
    using System;
    using System.Collections.Generic;

    public class PluginHost
    {
        public PluginHost(CoreManager core)
        {
            this.Actions = new HooksWrapper(core.WorldFilter);
        }

        public HooksWrapper Actions { get; private set; }
    }

    public class HooksWrapper
    {
        private WorldFilter worldFilter;

        public HooksWrapper(WorldFilter worldFilter)
        {
            this.worldFilter = worldFilter;
            this.Calls = new List<string>();
        }

        /// <summary>
        /// Every action received, in order; a chat line is kept as its text.
        /// </summary>
        public List<string> Calls { get; private set; }

        /// <summary>
        /// The open vendor's id, 0 when none is open.
        /// </summary>
        public int VendorId
        {
            get { return this.worldFilter.OpenVendor == null ? 0 : this.worldFilter.OpenVendor.MerchantId; }
        }

        public int BusyState
        {
            get { return 0; }
        }

        public int SelectedStackCount
        {
            set { this.Record("SelectedStackCount", value); }
        }

        public void AddChatText(string text, int color)
        {
            this.Record(text);
        }

        public void RequestId(int id)
        {
            this.Record("RequestId", id);
        }

        public void UseItem(int id, int target)
        {
            this.Record("UseItem", id, target);
        }

        public void SelectItem(int id)
        {
            this.Record("SelectItem", id);
        }

        public void MoveItem(int id, int container, int slot, bool stack)
        {
            this.Record("MoveItem", id, container, slot, stack);
        }

        public void VendorClearBuyList()
        {
            this.Record("VendorClearBuyList");
        }

        public void VendorAddBuyList(int id, int count)
        {
            this.Record("VendorAddBuyList", id, count);
        }

        public void VendorBuyAll()
        {
            this.Record("VendorBuyAll");
        }

        public void VendorClearSellList()
        {
            this.Record("VendorClearSellList");
        }

        public void VendorAddSellList(int id)
        {
            this.Record("VendorAddSellList", id);
        }

        public void VendorSellAll()
        {
            this.Record("VendorSellAll");
        }

        private void Record(string name, params object[] args)
        {
            string call = args.Length == 0 ? name : name + " " + string.Join(" ", args);
            this.Calls.Add(call);
            Console.WriteLine(call);
        }
    }
}
