// Stand-in for the Decal plug-in host (see README.md): the character's inventory and the vendors
// as the world file holds them, and the host's side that opens a vendor.
namespace Decal.Adapter.Wrappers
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class WorldFilter
    {
        public WorldFilter()
        {
            this.Inventory = new WorldObjectCollection();
            this.Vendors = new List<Vendor>();
        }

        public WorldObjectCollection Inventory { get; set; }

        public List<Vendor> Vendors { get; set; }

        [XmlIgnore]
        public Vendor OpenVendor { get; private set; }

        public event EventHandler<ApproachVendorEventArgs> ApproachVendor;

        public WorldObjectCollection GetInventory()
        {
            return this.Inventory;
        }

        /// <summary>
        /// The character approaches the vendor and opens it.
        /// </summary>
        public void OpenVendorById(int merchantId)
        {
            this.OpenVendor = this.Vendors.Find(v => v.MerchantId == merchantId);
            this.ApproachVendor?.Invoke(this, new ApproachVendorEventArgs(merchantId, this.OpenVendor));
        }
    }

    public class WorldObjectCollection : List<WorldObject>
    {
    }

    public class WorldObject
    {
        public WorldObject()
        {
            this.Longs = new List<LongValue>();
        }

        [XmlAttribute]
        public int Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public ObjectClass ObjectClass { get; set; }

        [XmlAttribute]
        public int Container { get; set; }

        [XmlElement("Long")]
        public List<LongValue> Longs { get; set; }

        public int Values(LongValueKey key)
        {
            return this.Values(key, 0);
        }

        public int Values(LongValueKey key, int defaultValue)
        {
            LongValue value = this.Longs.Find(l => l.Key == key);
            return value == null ? defaultValue : value.Value;
        }
    }

    public class LongValue
    {
        [XmlAttribute]
        public LongValueKey Key { get; set; }

        [XmlAttribute]
        public int Value { get; set; }
    }

    /// <summary>
    /// The host's wrappers hold a reference into the game client; here there is none to release.
    /// </summary>
    public abstract class DisposableByRefObject : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class Vendor : DisposableByRefObject
    {
        public Vendor()
        {
            this.Items = new List<WorldObject>();
        }

        [XmlAttribute]
        public int MerchantId { get; set; }

        [XmlAttribute]
        public double SellRate { get; set; }

        [XmlElement("Item")]
        public List<WorldObject> Items { get; set; }

        public IEnumerator<WorldObject> GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }
    }

    /// <summary>
    /// Decal's ObjectClass has many more classes than these six.
    /// </summary>
    public enum ObjectClass
    {
        Unknown,
        Container,
        Foci,
        Money,
        Scroll,
        TradeNote
    }

    /// <summary>
    /// Decal's LongValueKey has many more keys than these four, which here are 0 to 3.
    /// </summary>
    public enum LongValueKey
    {
        AssociatedSpell,
        EquippedSlots,
        StackCount,
        Value
    }
}
