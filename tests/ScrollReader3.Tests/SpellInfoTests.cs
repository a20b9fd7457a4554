/*
 * Exercises SpellInfo.setAdvancedValues against small in-memory spell and component tables,
 * checking learnability, level, ring detection and friendly names. Each test registers spells
 * through Add, which puts them in the shared spell table, and then builds a SpellInfo from an id
 * alone through Info, so a spell must be added before its info is read.
 */
namespace ScrollReader3.Tests
{
    using Decal.Filters;
    using Xunit;

    /// <summary>
    /// SpellInfo's rules through setAdvancedValues on a small spell and component table.
    /// </summary>
    public class SpellInfoTests
    {
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so every test starts from the
        /// constructor's tables and spells added in one test never reach another.
        /// </summary>
        private SpellTable spells = new SpellTable();
        private ComponentTable components = new ComponentTable();

        public SpellInfoTests()
        {
            // The listed ids are scarabs and 38 is the only herb; any other id, such as 99 used
            // later, is absent from the table.
            foreach (int id in new[] { 1, 2, 3, 4, 5, 6, 110, 112, 193 })
            {
                this.components.Add(new Component { Id = id, Type = new ComponentType { Name = "Scarab" } });
            }
            this.components.Add(new Component { Id = 38, Type = new ComponentType { Name = "Herb" } });
        }

        [Fact]
        public void LearnabilityFollowsTheRules()
        {
            Assert.True(this.Info(this.Add(1, 4, 10, "Focus Self I", "x", 1, 38)).isLearnable);
            Spell irresistible = this.Add(2, 4, 10, "Focus Self II", "x", 2, 38);
            irresistible.IsIrresistible = true;
            Assert.False(this.Info(irresistible).isLearnable);
            // These cases expect a spell to be unlearnable when it has only the herb, uses an
            // unknown component, or is a cantrip.
            Assert.False(this.Info(this.Add(3, 4, 10, "Focus Self III", "x", 38)).isLearnable);
            Assert.False(this.Info(this.Add(4, 4, 10, "Focus Self IV", "x", 4, 99)).isLearnable);
            SpellInfo cantrip = this.Info(this.Add(5, 4, 11, "Sigil of Focus", "x", 1));
            Assert.False(cantrip.isLearnable);
            Assert.True(cantrip.isCanTrip);
            Assert.False(this.Info(this.Add(3037, 4, 12, "Focus Self V", "x", 5)).isLearnable);
            Spell debuff = this.Add(6, 2, 13, "Drain Self I", "x", 1);
            debuff.IsDebuff = true;
            Assert.False(this.Info(debuff).isLearnable);
            Spell otherBuff = this.Add(7, 4, 14, "Incantation of Focus Other", "x", 193);
            otherBuff.IsUntargetted = false;
            Assert.False(this.Info(otherBuff).isLearnable);
            // The same Spell object is changed after being read once; the test expects a targeted
            // debuff to count as learnable while a targeted buff does not.
            otherBuff.IsDebuff = true;
            Assert.True(this.Info(otherBuff).isLearnable);
            Assert.False(this.Info(this.Add(8, 7, 15, "Sparks", "x", 1)).isLearnable);
        }

        [Fact]
        public void LevelComesFromTheFirstComponent()
        {
            // Expected levels follow the first component id: 3 gives 3, 112 gives 7 and 193 gives
            // 8.
            Assert.Equal(3, this.Info(this.Add(1, 1, 10, "Bolt III", "x", 3, 38)).Level);
            Assert.Equal(7, this.Info(this.Add(2, 1, 10, "Bolt VII", "x", 112, 38)).Level);
            Assert.Equal(8, this.Info(this.Add(3, 1, 10, "Bolt VIII", "x", 193, 38)).Level);
            // Two identical leading components mark a ring with level 0, while a different second
            // component leaves isRing false and still gives level 0.
            SpellInfo ring = this.Info(this.Add(4, 1, 11, "Bolt Ring", "x", 110, 110, 38));
            Assert.True(ring.isRing);
            Assert.Equal(0, ring.Level);
            SpellInfo mixed = this.Info(this.Add(5, 1, 11, "Bolt Blast", "x", 110, 2));
            Assert.False(mixed.isRing);
            Assert.Equal(666, mixed.Scarab);
            Assert.Equal(0, mixed.Level);
        }

        [Fact]
        public void FriendlyNamesReadTheSpellsKind()
        {
            Assert.Equal("Health to Mana 3", this.Info(this.Add(1, 2, 20, "Health to Mana Self III", "x", 3)).FriendlyName);
            Assert.Equal("Dispell Life 6", this.Info(this.Add(2, 2, 250, "Cleansing Self VI", "Dispels negative Life Magic enchantments", 6)).FriendlyName);
            Spell dispelOther = this.Add(3, 2, 250, "Cleansing Other VI", "Dispels negative Life Magic enchantments", 6);
            dispelOther.IsUntargetted = false;
            Assert.Equal("Dispell Other Life 6", this.Info(dispelOther).FriendlyName);
            // These are registered before the assertions below, which expect family-30 spells with
            // other names to be reported as Focus Self plus their level.
            this.Add(10, 4, 30, "Focus Self II", "x", 2);
            this.Add(11, 4, 30, "Focus Self I", "x", 1);
            Assert.Equal("Focus Self 7", this.Info(this.Add(12, 4, 30, "Mind's Gift", "x", 112)).FriendlyName);
            Assert.Equal("Focus Self 8", this.Info(this.Add(13, 4, 30, "Focus Self Incantation", "x", 193)).FriendlyName);
        }

        private Spell Add(int id, int school, int family, string name, string description, params int[] componentIds)
        {
            Spell spell = new Spell { Id = id, Family = family, Name = name, Description = description, IsUntargetted = true, Components = componentIds };
            // A school of 0 leaves School unset.
            if (school > 0)
            {
                spell.School = new SpellSchool { Id = school, Name = "School " + school };
            }
            this.spells.Add(spell);
            return spell;
        }

        private SpellInfo Info(Spell spell)
        {
            // Only the id is set, and setAdvancedValues reads everything else from the two tables,
            // so it sees every spell that Add has placed in the table so far.
            SpellInfo info = new SpellInfo();
            info.Id = spell.Id;
            info.setAdvancedValues(this.spells, this.components);
            return info;
        }
    }
}
