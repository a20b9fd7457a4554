// Stand-in for the Decal plug-in host (see README.md): the game's spell and component tables as
// the world file holds them.
namespace Decal.Filters
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class FileService
    {
        public FileService()
        {
            this.SpellTable = new SpellTable();
            this.ComponentTable = new ComponentTable();
        }

        public SpellTable SpellTable { get; set; }

        public ComponentTable ComponentTable { get; set; }
    }

    public class SpellTable : List<Spell>
    {
        public int Length
        {
            get { return this.Count; }
        }

        public Spell GetById(int id)
        {
            return this.Find(s => s.Id == id);
        }
    }

    public class Spell
    {
        [XmlAttribute]
        public int Id { get; set; }

        [XmlAttribute]
        public int IconId { get; set; }

        [XmlAttribute]
        public int Family { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Description { get; set; }

        [XmlAttribute]
        public int Difficulty { get; set; }

        [XmlAttribute]
        public bool IsIrresistible { get; set; }

        [XmlAttribute]
        public bool IsOffensive { get; set; }

        [XmlAttribute]
        public bool IsFellowship { get; set; }

        [XmlAttribute]
        public bool IsDebuff { get; set; }

        [XmlAttribute]
        public bool IsUntargetted { get; set; }

        /// <summary>
        /// Null for a spell of no school.
        /// </summary>
        public SpellSchool School { get; set; }

        [XmlAttribute("Components")]
        public int[] Components { get; set; }

        [XmlIgnore]
        public SpellComponentIDs ComponentIDs
        {
            get { return new SpellComponentIDs(this.Components ?? new int[0]); }
        }
    }

    public class SpellSchool
    {
        [XmlAttribute]
        public int Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }
    }

    public class SpellComponentIDs
    {
        private int[] ids;

        public SpellComponentIDs(int[] ids)
        {
            this.ids = ids;
        }

        public int Length
        {
            get { return this.ids.Length; }
        }

        public int this[int index]
        {
            get { return this.ids[index]; }
        }
    }

    public class ComponentTable : List<Component>
    {
        public Component GetById(int id)
        {
            return this.Find(c => c.Id == id);
        }
    }

    public class Component
    {
        [XmlAttribute]
        public int Id { get; set; }

        public ComponentType Type { get; set; }
    }

    public class ComponentType
    {
        [XmlAttribute]
        public string Name { get; set; }
    }
}
