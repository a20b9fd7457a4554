/*
 * Builds a classification record for one spell from Decal's spell and component tables, mainly to
 * decide whether a scroll of it can be learned and to give it a level and a readable name.
 * copySpellValues copies raw values from a Spell. setAdvancedValues reloads the spell by Id, then
 * applies name, description, family, school and component rules that derive isLearnable, the
 * scarab-based Level and several category flags, and finishes with friendlyName for learnable
 * spells. The static helpers are pure string and number tests shared by both steps.
 */
namespace ScrollReader3
{
    using Decal.Filters;
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    
    public class SpellInfo
    {
        public int Id;
        public int IconId;
        public int Family;
        public int SchoolId;
        public int Difficulty;
        /// <summary>
        /// Holds the first component id when it is recognised as a scarab level, 666 for a 110-led
        /// list that is not a pair of equal scarabs, and 0 when no case applies; intLevel turns it
        /// into Level.
        /// </summary>
        public int Scarab;
        public int Level;
        public string Name;
        public string Description;
        public string FriendlyName;
        public string School;
        public bool isFellowship;
        public bool isLearnable;
        public bool isOffensive;
        public bool isIrresistible;
        public bool isDebuff;
        /// <summary>
        /// True when the spell is targeted, the inverse of Spell.IsUntargetted.
        /// </summary>
        public bool isOther;
        public bool isQuestSpell;
        public bool isCreatureSpellOnly;
        public bool isCanTrip;
        public bool isArc;
        public bool isRing;
        public bool isTransferSpell;
        public bool isBloodDrinker;
        public bool isSpiritDrinker;
        public bool isDispell;
        public string transferFrom;
        public string transferTo;
        public string dispellSchool;
        /// <summary>
        /// Counts the scarab-type components found before any missing component stopped the scan.
        /// </summary>
        public int numScarabs;
        /// <summary>
        /// Text of the form "Id != 1234 // Name", the same shape as the terms in the Id exclusion
        /// list in setAdvancedValues.
        /// </summary>
        public string _meta;
        
        /// <summary>
        /// Leaves Id at 0, so setAdvancedValues on such an instance returns without doing anything
        /// until Id is set.
        /// </summary>
        public SpellInfo()
        {
            this.FriendlyName = string.Empty;
            this.Scarab = 0;
        }
    
        public SpellInfo(Spell s)
        {
            this.copySpellValues(s);
        }
    
        /// <summary>
        /// Resets the derived counters and FriendlyName, and starts isLearnable as the inverse of
        /// isIrresistible. A spell whose School is null is recorded as SchoolId 5 with the name
        /// "Void", the value that every school-5 branch later tests.
        /// </summary>
        public void copySpellValues(Spell s)
        {
            this.Id = s.Id;
            this.IconId = s.IconId;
            this.Family = s.Family;
            this.Scarab = 0;
            this.Name = s.Name;
            this.Description = s.Description;
            this.FriendlyName = string.Empty;
            this.isIrresistible = s.IsIrresistible;
            this.isLearnable = !this.isIrresistible;
            this.isOffensive = s.IsOffensive;
            this.isFellowship = s.IsFellowship;
            this.isDebuff = s.IsDebuff;
            this.isOther = !s.IsUntargetted;
            this.isQuestSpell = false;
            this.Difficulty = s.Difficulty;
            this.numScarabs = 0;
            if (s.School == null)
            {
                this.SchoolId = 5;
                this.School = "Void";
            }
            else
            {
                this.SchoolId = s.School.Id;
                this.School = s.School.Name;
            }
        }
    
        /// <summary>
        /// Does nothing for Id 0. Otherwise it reloads the spell from spellTable and runs
        /// copySpellValues again, overwriting earlier values. Flags such as isCanTrip, isDispell,
        /// isCreatureSpellOnly and isRing are only ever set to true here, so they survive repeated
        /// calls. After that reset every rule can only clear isLearnable, never set it, so
        /// learnability ends up as the AND of all the rules.
        /// </summary>
        public void setAdvancedValues(SpellTable spellTable, ComponentTable compTable)
        {
            if (this.Id == 0)
            {
                return;
            }
            Spell spellById = spellTable.GetById(this.Id);
            this.copySpellValues(spellById);
            // isArc is computed only for schools 1 and 5; for any other school it keeps its
            // previous value.
            if (this.SchoolId == 1 || this.SchoolId == 5)
            {
                this.isArc = SpellInfo.isArcSpell(this.Name);
            }
            // For the dispel family the school named in the description is stored. A description
            // that names none of the three schools getDispellSchool knows makes the spell
            // unlearnable.
            if (this.Family == 250)
            {
                this.isDispell = true;
                this.dispellSchool = SpellInfo.getDispellSchool(this.Description);
                if (string.Empty.Equals(this.dispellSchool))
                {
                    this.isLearnable = false;
                }
            }
            if (this.Family == 607 || this.Family == 608 || this.Family == 609)
            {
                this.isLearnable = false;
                this.isCreatureSpellOnly = true;
            }
            if (this.Family > 677 && this.Family < 693)
            {
                this.isLearnable = false;
            }
            // These name and description patterns mark spells as unlearnable, and some also flag
            // them as cantrips or creature-only; friendlyName reads isCanTrip to keep a cantrip's
            // own name.
            if (this.Name.StartsWith("Sigil of ") || this.Name.StartsWith("Weave of ") || this.Name.StartsWith("Shroud of ") || this.Name.Equals("Cloaked in Skill"))
            {
                this.isLearnable = false;
                this.isCanTrip = true;
            }
            if (this.Description.Equals("CREATURE MAGIC ONLY!") || this.Name.StartsWith("Harbinger ") || this.Name.StartsWith("Collector ") || this.Name.StartsWith("Empyrean "))
            {
                this.isLearnable = false;
                this.isCreatureSpellOnly = true;
            }
            if (this.Description.Contains("Additional spells can be layered over this") || this.Description.Contains("Additional protection can be layered over this"))
            {
                this.isLearnable = false;
                this.isCanTrip = true;
            }
            if (this.Description.Contains("This spell is not affected by mana conversion"))
            {
                this.isLearnable = false;
            }
            if (this.Description.EndsWith(" by 100 for a short time.") || this.Description.EndsWith(" for five minutes.") || this.Description.EndsWith(" for three hours."))
            {
                this.isLearnable = false;
            }
            if (this.Name.StartsWith("Prodigal ") || this.Name.StartsWith("Spectral ") || this.Name.StartsWith("Nimble Fingers "))
            {
                this.isLearnable = false;
                this.isCanTrip = true;
            }
            if (this.Name.StartsWith("Acid Spit "))
            {
                this.isLearnable = false;
            }
            if (this.Name.StartsWith("Master ") && this.Name.EndsWith(" Boon"))
            {
                this.isLearnable = false;
            }
            if (this.Name.StartsWith("Bael'zharon"))
            {
                this.isLearnable = false;
            }
            // The explicit Id exclusions apply only while the spell is still learnable, so they
            // can only clear the flag.
            if (this.isLearnable)
            {
                this.isLearnable = this.Id != 3037 && this.Id != 5011 && this.Id != 3111 && this.Id != 3116 && this.Id != 3120 && this.Id != 3109 && this.Id != 3118 && this.Id != 3107 && this.Id != 3108 && this.Id != 2706 && this.Id != 3651 && this.Id != 3110 && this.Id != 3119 && this.Id != 3115 && this.Id != 3112 && this.Id != 3117 && this.Id != 3913 && this.Id != 4087 && this.Id != 4089 && this.Id != 4400 && this.Id != 3025 && this.Id != 4269 && this.Id != 4267 && this.Id != 4217 && this.Id != 3928 && this.Id != 4197 && this.Id != 3433 && this.Id != 4088 && this.Id != 2414 && this.Id != 3038 && this.Id != 4266 && this.Id != 2420 && this.Id != 4199 && this.Id != 3092 && this.Id != 3093 && this.Id != 3094 && this.Id != 3269 && this.Id != 3916 && this.Id != 2637 && this.Id != 3901 && this.Id != 3835 && this.Id != 3526 && this.Id != 3451 && this.Id != 2431 && this.Id != 3440 && this.Id != 3066 && this.Id != 3068 && this.Id != 3040 && this.Id != 3039 && this.Id != 3041 && this.Id != 3454 && this.Id != 3926 && this.Id != 3456 && this.Id != 3836 && this.Id != 2814 && this.Id != 3121 && this.Id != 4939 && this.Id != 3054 && this.Id != 4716 && this.Id != 4270 && this.Id != 4215 && this.Id != 4018 && this.Id != 3848 && this.Id != 4040 && this.Id != 2370 && this.Id != 4090 && this.Id != 2786 && this.Id != 4021 && this.Id != 4112 && this.Id != 2419 && this.Id != 4201 && this.Id != 2427 && this.Id != 3533 && this.Id != 4925 && this.Id != 3961 && this.Id != 2366 && this.Id != 2425 && this.Id != 3863 && this.Id != 3036 && this.Id != 4206 && this.Id != 3267 && this.Id != 2371 && this.Id != 4268 && this.Id != 2424 && this.Id != 3530 && this.Id != 3123 && this.Id != 3959 && this.Id != 4100 && this.Id != 2965 && this.Id != 3827 && this.Id != 4210 && this.Id != 4194 && this.Id != 3047 && this.Id != 3441 && this.Id != 3860 && this.Id != 3849 && this.Id != 3531 && this.Id != 3071 && this.Id != 3848 && this.Id != 3442 && this.Id != 2421 && this.Id != 4099 && this.Id != 3864 && this.Id != 2787 && this.Id != 4017 && this.Id != 3962 && this.Id != 3113 && this.Id != 3862 && this.Id != 5121 && this.Id != 5114 && this.Id != 3866 && this.Id != 3460 && this.Id != 2139 && this.Id != 3114 && this.Id != 3908 && this.Id != 2636 && this.Id != 3909 && this.Id != 5182 && this.Id != 5536 && this.Id != 5068 && this.Id != 4631 && this.Id != 4620 && this.Id != 4614 && this.Id != 4590 && this.Id != 4628 && this.Id != 4534 && this.Id != 2296 && this.Id != 2298 && this.Id != 2317 && this.Id != 2316 && this.Id != 2315 && this.Id != 2314 && this.Id != 2313 && this.Id != 2312 && this.Id != 2310 && this.Id != 2305 && this.Id != 2304 && this.Id != 2302 && this.Id != 2299 && this.Id != 5361 && this.Id != 5370 && this.Id != 5044 && this.Id != 4632 && this.Id != 4629 && this.Id != 4625 && this.Id != 4617 && this.Id != 4611 && this.Id != 4587 && this.Id != 4531 && this.Id != 5531;
            }
            // School-specific rules follow, and the final else makes any SchoolId outside 1 to 5
            // unlearnable.
            if (this.SchoolId == 4)
            {
                if (this.isDebuff && !this.isOther)
                {
                    this.isLearnable = false;
                }
                if (this.Description.ToLower().Contains("the shadow child") || this.Name.StartsWith("Champion's ") || this.Name.StartsWith("Master Chef's ") || this.Name.StartsWith("Aerbax") && this.Name.Contains(" Shield") || this.Description.StartsWith("Nullifies Aerbax's "))
                {
                    this.isLearnable = false;
                    this.isCreatureSpellOnly = true;
                }
            }
            else if (this.SchoolId == 3)
            {
                // In family 214, targeted versions are unlearnable and untargeted ones are flagged
                // as quest spells. In family 215, targeted versions are dropped except Id 1636.
                if (this.Family == 214)
                {
                    if (this.isOther)
                    {
                        this.isLearnable = false;
                    }
                    else
                    {
                        this.isQuestSpell = true;
                    }
                }
                if (this.Family == 215 && this.isOther && this.Id != 1636)
                {
                    this.isLearnable = false;
                }
                // Families 154 and 155 are split by whether the description mentions only weapons
                // or only magic casters; friendlyName uses these flags to match a base spell of
                // the same kind.
                if (this.Family == 154 || this.Family == 155)
                {
                    this.isBloodDrinker = SpellInfo.isBD(this.Description);
                    this.isSpiritDrinker = SpellInfo.isSD(this.Description);
                }
            }
            else if (this.SchoolId == 2)
            {
                if ((this.isDebuff || this.isOffensive) && !this.isOther)
                {
                    this.isLearnable = false;
                }
                if (this.Description.StartsWith("Target's flesh is left open and vulnerable"))
                {
                    this.isLearnable = false;
                    this.isCreatureSpellOnly = true;
                }
                if (this.Family == 83)
                {
                    this.isLearnable = false;
                }
                // Transfer spells are recognised from the name alone. For example, "Stamina to
                // Mana Self" gives transferFrom "Stamina" and transferTo "Mana", and only
                // untargeted transfers stay learnable.
                string[] transfer = SpellInfo.transferSpellAttributes(this.Name);
                this.isTransferSpell = transfer.Length == 2;
                if (this.isTransferSpell)
                {
                    this.transferFrom = transfer[0];
                    this.transferTo = transfer[1];
                    if (this.isOther)
                    {
                        this.isLearnable = false;
                    }
                }
            }
            else if (this.SchoolId == 1)
            {
                if (this.Family == 409)
                {
                    this.isLearnable = false;
                }
                if (this.Name.EndsWith(" with 300 Spellpower") || this.Name.EndsWith(" with 350 Spellpower"))
                {
                    this.isLearnable = false;
                }
            }
            else if (this.SchoolId == 5)
            {
                // School-5 spells need no school-specific rule beyond not being irresistible.
                this.isLearnable = this.isLearnable && !this.isIrresistible;
            }
            else
            {
                this.isLearnable = false;
            }
            // Each component is looked up in turn. A missing one makes a non-school-5 spell
            // unlearnable and ends the scan, so numScarabs then counts only the scarabs seen
            // before it. School-5 spells skip missing components and keep scanning.
            SpellComponentIDs componentIDs = spellById.ComponentIDs;
            List<int> scarabIds = new List<int>();
            for (int i = 0; i < componentIDs.Length; ++i)
            {
                Component component = compTable.GetById(componentIDs[i]);
                if (component == null && this.SchoolId != 5)
                {
                    this.isLearnable = false;
                    break;
                }
                if (component != null && component.Type.Name.Equals("Scarab"))
                {
                    scarabIds.Add(component.Id);
                }
            }
            this.numScarabs = scarabIds.Count;
            // The level is read from the first component id only. If that id matches none of the
            // cases below, Scarab stays 0 and Level becomes 0.
            if (this.numScarabs > 0)
            {
                if (componentIDs[0] > 0 && componentIDs[0] < 6)
                {
                    this.Scarab = componentIDs[0];
                }
                else if (componentIDs[0] == 110)
                {
                    if (this.numScarabs == 2 && componentIDs[1] == componentIDs[0])
                    {
                        this.Scarab = componentIDs[0];
                        this.isRing = true;
                    }
                    else
                    {
                        this.Scarab = 666;
                    }
                }
                else if (componentIDs[0] == 6 || componentIDs[0] == 112)
                {
                    if (this.numScarabs == 1 || this.numScarabs == 2 && componentIDs[1] == 110)
                    {
                        this.Scarab = componentIDs[0];
                        if (this.Name.Contains("Incantation"))
                        {
                            this.Scarab = 193;
                            this.isLearnable = false;
                        }
                    }
                }
                else if (componentIDs[0] == 193)
                {
                    this.Scarab = componentIDs[0];
                    if ((this.SchoolId == 4 || this.SchoolId == 2) && this.isOther && !this.isDebuff)
                    {
                        this.isLearnable = false;
                    }
                }
            }
            else if (this.SchoolId != 5)
            {
                this.isLearnable = false;
            }
            this.Level = SpellInfo.intLevel(this.Scarab);
            // At level 8 in schools 2 and 4, only targeted debuffs and untargeted non-debuffs stay
            // learnable. For example, a targeted non-debuff is cleared here, and so is Id 4312.
            if (this.isLearnable && this.Level == 8 && (this.SchoolId == 4 || this.SchoolId == 2))
            {
                this.isLearnable = this.isOther ? this.isDebuff : !this.isDebuff;
                this.isLearnable = this.isLearnable && this.Id != 4312;
            }
            // The readable name is built only for learnable spells; all others keep the empty
            // FriendlyName set by copySpellValues.
            if (this.isLearnable)
            {
                this.FriendlyName = SpellInfo.friendlyName(this, spellTable);
            }
            this._meta = string.Format("Id != {0} // {1}", this.Id, this.Name);
        }
    
        /// <summary>
        /// Uses the first branch that applies. Transfer spells become "From to To" plus the level,
        /// and cantrips keep their name. Dispels, family 67 self spells, family 435 "Nuhmudira"
        /// spells and Incantation names get fixed patterns, and everything else is named after the
        /// base spell of its family. Every fellowship spell then gets a "-Fellowship Version-"
        /// suffix. Example: a Health to Mana transfer with Scarab 112 gives "Health to Mana 7".
        /// </summary>
        public static string friendlyName(SpellInfo s, SpellTable t)
        {
            string name = s.Name;
            if (s.isTransferSpell)
            {
                name = s.transferFrom + " to " + s.transferTo + SpellInfo.niceLevel(s.Scarab);
            }
            else if (s.isCanTrip)
            {
                name = s.Name;
            }
            else if (s.isDispell)
            {
                // Untargeted dispels, and every school-3 dispel, get the plain "Dispell" form;
                // targeted dispels of other schools get "Dispell Other".
                if (s.SchoolId == 3 || !s.isOther)
                {
                    name = string.Format("Dispell {0}{1}", s.dispellSchool, SpellInfo.niceLevel(s.Scarab));
                }
                else
                {
                    name = string.Format("Dispell Other {0}{1}", s.dispellSchool, SpellInfo.niceLevel(s.Scarab));
                }
            }
            else if (s.Family == 67 && !s.isOther)
            {
                name = string.Format("{0}{1}", s.SchoolId == 2 ? "Heal Self" : "Healing Mastery Self", SpellInfo.niceLevel(s.Scarab));
            }
            else if (s.Family == 435 && s.Name.Contains("Nuhmudira"))
            {
                name = string.Format("Nuhmudira's Salvaging {0}{1}", s.isOther ? "Other" : "Self", SpellInfo.niceLevel(s.Scarab));
            }
            else if (s.Name.EndsWith(" Incantation"))
            {
                name = s.Name.Replace(" Incantation", " 8");
            }
            else if (s.Name.StartsWith("Incantation of "))
            {
                name = s.Name.Replace("Incantation of ", string.Empty) + " 8";
            }
            else
            {
                // Scans the whole spell table for the lowest member of the same family. A
                // candidate must share the targeting, be an arc if this spell is one, and have a
                // positive first component. When this spell is school 5, the candidate's school
                // must be null or 5. It must also be the same drinker kind and carry none of the
                // four excluded names. The smallest first component id wins, and the scan stops at
                // 1, the lowest positive value.
                Spell baseSpell = null;
                Regex regex = new Regex(" (I|II|III|IV|V|VI)$");
                for (int i = 0; i < t.Length; ++i)
                {
                    Spell candidate = t[i];
                    if (candidate.Family == s.Family && candidate.IsUntargetted != s.isOther && (!s.isArc || SpellInfo.isArcSpell(candidate.Name)) && candidate.ComponentIDs.Length > 0 && candidate.ComponentIDs[0] > 0)
                    {
                        bool matches = true;
                        if (matches && s.SchoolId == 5 && (candidate.School != null && candidate.School.Id != 5))
                        {
                            matches = false;
                        }
                        if (matches && s.isSpiritDrinker)
                        {
                            matches = SpellInfo.isSD(candidate.Description);
                        }
                        else if (matches && s.isBloodDrinker)
                        {
                            matches = SpellInfo.isBD(candidate.Description);
                        }
                        if (matches && (candidate.Name.Contains("Acid Spray") || candidate.Name.Contains("Sparking Fury") || candidate.Name.Contains("Exploding Magma") || candidate.Name.Contains("Liquefy Flesh")))
                        {
                            matches = false;
                        }
                        if (matches && (baseSpell == null || candidate.ComponentIDs[0] < baseSpell.ComponentIDs[0]))
                        {
                            baseSpell = candidate;
                            if (baseSpell.ComponentIDs[0] == 1)
                            {
                                break;
                            }
                        }
                    }
                }
                if (baseSpell != null)
                {
                    name = baseSpell.Name;
                    if (regex.IsMatch(name))
                    {
                        name = regex.Replace(name, SpellInfo.niceLevel(s.Scarab));
                    }
                    else
                    {
                        name += SpellInfo.niceLevel(s.Scarab);
                    }
                }
            }
            if (s.isFellowship)
            {
                name = string.Format("{0} -Fellowship Version-", name);
            }
            return name;
        }
    
        /// <summary>
        /// Maps scarab ids to spell levels: 1 to 6 map to themselves, 112 to 7 and 193 to 8.
        /// Everything else, including 0, 110 and 666, maps to 0.
        /// </summary>
        public static int intLevel(int scarab)
        {
            if (scarab > 0)
            {
                if (scarab < 7)
                {
                    return scarab;
                }
                if (scarab == 193)
                {
                    return 8;
                }
                if (scarab == 112)
                {
                    return 7;
                }
            }
            return 0;
        }
    
        /// <summary>
        /// Returns " N" for levels 1 to 8, with a leading space so it can be appended to a name,
        /// and an empty string for level 0. Example: niceLevel(112) is " 7".
        /// </summary>
        public static string niceLevel(int scarab)
        {
            int level = SpellInfo.intLevel(scarab);
            if (level > 0 && level < 9)
            {
                return string.Format(" {0}", level);
            }
            return string.Empty;
        }
    
        /// <summary>
        /// " Arc" counts only when followed by a space or the end of the name, so a name like
        /// "Example Archer" does not match.
        /// </summary>
        public static bool isArcSpell(string n)
        {
            return n.Contains(" Arc ") || n.EndsWith(" Arc");
        }
    
        /// <summary>
        /// Returns a two-element {from, to} array when the name has Stamina, Mana or Health, then
        /// "to", then another of these words. Otherwise it returns an empty array, which
        /// setAdvancedValues reads as not a transfer. Because the wildcards are greedy, the "to"
        /// group takes the last such word in the name.
        /// </summary>
        public static string[] transferSpellAttributes(string n)
        {
            Regex regex = new Regex("(?<from>Stamina|Mana|Health).*to.*(?<to>Stamina|Mana|Health)");
            if (regex.IsMatch(n))
            {
                Match match = regex.Match(n);
                return new string[2]
                {
                    match.Result("${from}").Trim(),
                    match.Result("${to}").Trim()
                };
            }
            return new string[0];
        }
    
        /// <summary>
        /// True for descriptions that mention "weapon" but not "magic caster", and isSD is the
        /// reverse. The two never hold together, and both are false when a description mentions
        /// both or neither.
        /// </summary>
        public static bool isBD(string d)
        {
            return d.Contains("weapon") && !d.Contains("magic caster");
        }
    
        public static bool isSD(string d)
        {
            return !d.Contains("weapon") && d.Contains("magic caster");
        }
    
        /// <summary>
        /// Checks Creature, then Item, then Life, and returns the first one found; an empty string
        /// means none matched.
        /// </summary>
        public static string getDispellSchool(string d)
        {
            if (d.Contains("negative Creature Magic enchantments"))
            {
                return "Creature";
            }
            if (d.Contains("negative Item Magic enchantments"))
            {
                return "Item";
            }
            if (d.Contains("negative Life Magic enchantments"))
            {
                return "Life";
            }
            return string.Empty;
        }
    }
}
