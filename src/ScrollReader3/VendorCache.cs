/*
 * Caches, per vendor id, the scroll items the open vendor sells, keyed by object id and priced at
 * item value times the vendor's sell rate. The first request for a vendor reads Decal's
 * WorldFilter.OpenVendor and stores the result. Later requests for that id return the stored
 * dictionary without reading the vendor again.
 */
namespace ScrollReader3
{
    using Decal.Adapter;
    using Decal.Adapter.Wrappers;
    using System;
    using System.Collections.Generic;
    
    internal class VendorCache
    {
        private Dictionary<int, Dictionary<int, VendorItem>> cache;
        private PluginHost Host;
        private WorldFilter WorldFilter;
        
        public VendorCache(PluginHost host, WorldFilter wf)
        {
            this.cache = new Dictionary<int, Dictionary<int, VendorItem>>();
            this.Host = host;
            this.WorldFilter = wf;
        }
    
        public Dictionary<int, VendorItem> getVendorInventory()
        {
            // Uses the id of the vendor the client currently has open, as given by
            // Host.Actions.VendorId.
            return this.getVendorInventory(this.Host.Actions.VendorId);
        }
    
        public Dictionary<int, VendorItem> getVendorInventory(int vendorId)
        {
            Dictionary<int, VendorItem> items = new Dictionary<int, VendorItem>();
            Vendor openVendor = this.WorldFilter.OpenVendor;
            // A cache hit returns the stored dictionary itself, so any change a caller makes to it
            // persists in the cache. With id 0 or no open vendor, an empty dictionary is returned
            // and nothing is cached, so a later call tries again.
            try
            {
                if (this.cache.ContainsKey(vendorId))
                {
                    return this.cache[vendorId];
                }
                if (vendorId != 0 && openVendor != null)
                {
                    foreach (WorldObject wo in openVendor)
                    {
                        if (wo.ObjectClass == ObjectClass.Scroll)
                        {
                            // Price example: value 100 at sell rate 1.15 gives 115. Math.Round
                            // rounds halves to the even number, so 27.5 gives 28 and 26.5 gives
                            // 26.
                            VendorItem vendorItem = new VendorItem(wo.Name, wo.Id, wo.Values(LongValueKey.AssociatedSpell, 0), Math.Round(wo.Values(LongValueKey.Value, 0) * openVendor.SellRate));
                            items.Add(wo.Id, vendorItem);
                        }
                    }
                    this.cache.Add(vendorId, items);
                }
            }
            finally
            {
                // The OpenVendor wrapper is disposed on every call, whether or not the cache was
                // hit.
                if (openVendor != null)
                {
                    ((DisposableByRefObject) openVendor).Dispose();
                }
            }
            return items;
        }
    
        public bool contains(int vendorId)
        {
            return this.cache.ContainsKey(vendorId);
        }
    }
}
