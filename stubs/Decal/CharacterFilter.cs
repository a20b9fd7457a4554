// Stand-in for the Decal plug-in host (see README.md): the logged-in character as the world
// file holds it, and the host's side that raises its events.
namespace Decal.Adapter.Wrappers
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class CharacterFilter
    {
        public CharacterFilter()
        {
            this.Skills = new SkillInfoCollection();
            this.KnownSpells = new List<int>();
        }

        [XmlAttribute]
        public int Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Server { get; set; }

        public SkillInfoCollection Skills { get; set; }

        [XmlArrayItem("Spell")]
        public List<int> KnownSpells { get; set; }

        public event EventHandler LoginComplete;

        public event EventHandler<LogoffEventArgs> Logoff;

        public event EventHandler<SpellbookEventArgs> SpellbookChange;

        public bool IsSpellKnown(int spellId)
        {
            return this.KnownSpells.Contains(spellId);
        }

        public void CompleteLogin()
        {
            this.LoginComplete?.Invoke(this, EventArgs.Empty);
        }

        public void LogOff()
        {
            this.Logoff?.Invoke(this, new LogoffEventArgs());
        }

        /// <summary>
        /// The spell enters the spellbook.
        /// </summary>
        public void LearnSpell(int spellId)
        {
            this.KnownSpells.Add(spellId);
            this.SpellbookChange?.Invoke(this, new SpellbookEventArgs(AddRemoveEventType.Add, spellId));
        }
    }

    public class SkillInfoCollection : List<SkillInfoWrapper>
    {
        public SkillInfoWrapper this[CharFilterSkillType skill]
        {
            get { return this.Find(s => s.Skill == skill); }
        }
    }

    public class SkillInfoWrapper
    {
        [XmlAttribute]
        public CharFilterSkillType Skill { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public TrainingType Training { get; set; }

        [XmlAttribute]
        public int Buffed { get; set; }
    }

    /// <summary>
    /// Decal's CharFilterSkillType lists every skill of the game; this stub holds only these six,
    /// numbered 0 to 5 in order.
    /// </summary>
    public enum CharFilterSkillType
    {
        CreatureEnchantment,
        ItemEnchantment,
        LifeMagic,
        WarMagic,
        Alchemy,
        MeleeDefense
    }

    public enum TrainingType
    {
        Unusable,
        Untrained,
        Trained,
        Specialized
    }

    public enum AddRemoveEventType
    {
        Add,
        Delete
    }
}
