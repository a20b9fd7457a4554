namespace ScrollReader3
{
    /// <summary>
    /// A scroll on sale: the vendor's item id, the spell it teaches and its price in pyreals.
    /// </summary>
    internal class VendorItem
    {
        public string name;
        public int Id;
        public int assocSpell;
        public double price;
        
        public VendorItem(string name, int id, int assocSpell, double price)
        {
            this.name = name;
            this.Id = id;
            this.assocSpell = assocSpell;
            this.price = price;
        }
    }
}
