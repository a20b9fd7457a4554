/*
 * Runs the plug-in end to end through PluginRun. Each test clicks and ticks named view controls
 * and feeds login, logoff, spell-learned, chat and vendor events through the core. It then checks
 * the host calls recorded, the status text, the list rows or the files written. The plug-in's chat
 * lines are recorded among those host calls, which is how Said finds them, and a true result from
 * WriteChat or TypeText is read as the line being eaten. The helpers at the end shape the world
 * before loading and read the list and the exported files.
 */
namespace ScrollReader3.Tests
{
    using System.IO;
    using System.Linq;
    using Decal.Adapter.Wrappers;
    using VirindiViewService;
    using VirindiViewService.Controls;
    using Xunit;

    /// <summary>
    /// Each task as the stand-in host drives the plug-in through its view and events, on the
    /// example's world: scrolls 101 (spell 3), 102 (41) and 105 (51) are unknown and learnable,
    /// 103 needs more skill and 104 is known; vendor 7000 sells 701 (115 pyreals) and 704 (4600)
    /// that are wanted, and the character holds 3000 pyreals and a stack of two trade notes.
    /// </summary>
    public class PluginCoreTests
    {
        [Fact]
        public void StartsWithItsViewAndUnloadsCleanly()
        {
            // With login false only loading has happened, yet the status already reads Idle and no
            // error log exists.
            using (PluginRun run = new PluginRun(login: false))
            {
                Assert.Equal("Idle", run.Status);
                Assert.False(File.Exists(PluginRun.Files + "/errorLog.txt"));
                run.Core.CharacterFilter.CompleteLogin();
                // Unload must take the view off Service.Views and stop eating chat, and a later
                // logoff must leave no settings file.
                run.Plugin.Unload();
                Assert.DoesNotContain(run.View, Service.Views);
                Assert.False(run.Core.WriteChat("Scrivener of Dereth"));
                run.Core.CharacterFilter.LogOff();
                Assert.False(File.Exists(PluginRun.Files + "/Local Tester.settings.xml"));
            }
        }

        [Fact]
        public void SettingsTickedAreSavedAtLogoffAndLoadedAtLogin()
        {
            using (PluginRun run = new PluginRun())
            {
                Assert.True(run.Said("Init done."));
                Assert.True(Directory.Exists(PluginRun.Files + "/exports"));
                Assert.True(((HudCheckBox) run.View["chkLearnLvl7"]).Checked);
                Assert.False(((HudCheckBox) run.View["chkLearnRing"]).Checked);
                // Tick leaves each box in the given state and raises Change either way, and the
                // logoff then saves both.
                run.Tick("chkLearnLvl7", false);
                run.Tick("chkLearnRing", true);
                run.Core.CharacterFilter.LogOff();
            }
            // keepFiles keeps the saved settings, so this second run's login must load the two
            // changed boxes.
            using (PluginRun run = new PluginRun(keepFiles: true))
            {
                Assert.False(((HudCheckBox) run.View["chkLearnLvl7"]).Checked);
                Assert.True(((HudCheckBox) run.View["chkLearnRing"]).Checked);
            }
        }

        [Fact]
        public void LearnUsesEachUnknownScrollOnTheGamesReplies()
        {
            using (PluginRun run = new PluginRun())
            {
                // The three scrolls are used in id order, one per reply: LearnSpell(3) answers
                // 101, the not-skilled message (eaten, since WriteChat returns true) answers 102,
                // and LearnSpell(51) answers 105 and ends the run.
                run.Click("btnLearn");
                Assert.True(run.Said("Done scanning, found 3 unknown scrolls."));
                Assert.Equal("Learning", run.Status);
                Assert.Equal("UseItem 101 0", run.Host.Actions.Calls.Last());
                run.Core.CharacterFilter.LearnSpell(3);
                Assert.Equal("UseItem 102 0", run.Host.Actions.Calls.Last());
                Assert.True(run.Core.WriteChat("You are not skilled enough to learn this spell."));
                Assert.Equal("UseItem 105 0", run.Host.Actions.Calls.Last());
                run.Core.CharacterFilter.LearnSpell(51);
                Assert.True(run.Said("Finished learning."));
                Assert.Equal("Idle", run.Status);
                Assert.True(File.Exists(PluginRun.Files + "/Local Tester.settings.xml"));
            }
        }

        [Fact]
        public void LearnTakesOnlyScrollsTheLearnBoxesAllow()
        {
            using (PluginRun run = new PluginRun(core => core.CharacterFilter.Skills[CharFilterSkillType.ItemEnchantment].Buffed = 275))
            {
                // Blood Drinker VI (difficulty 300) now needs no more than skill + 25.
                run.Click("btnLearn");
                // At skill 275, scroll 103 joins the other three to make four. Clearing the war,
                // level 2 and level 6 boxes then leaves only 102.
                Assert.True(run.Said("Done scanning, found 4 unknown scrolls."));
                run.Click("btnAbort");
                run.Tick("chkLearnWar", false);
                run.Tick("chkLearnLvl2", false);
                run.Tick("chkLearnLvl6", false);
                run.Click("btnLearn");
                Assert.True(run.Said("Done scanning, found 1 unknown scrolls."));
                Assert.Equal("UseItem 102 0", run.Host.Actions.Calls.Last());
            }
        }

        [Fact]
        public void AbortStopsTheRun()
        {
            using (PluginRun run = new PluginRun())
            {
                run.Click("btnLearn");
                // After an abort, late replies to the scroll already in use must cause no further
                // host call.
                run.Click("btnAbort");
                Assert.Equal("Idle", run.Status);
                int calls = run.Host.Actions.Calls.Count;
                run.Core.CharacterFilter.LearnSpell(3);
                run.Core.WriteChat("You already know that spell.");
                Assert.Equal(calls, run.Host.Actions.Calls.Count);
                // A logoff mid-run stops the chain at the next reply.
                run.Click("btnLearn");
                // Calls also holds the plug-in's chat lines, so the check looks at the second
                // entry from the end, not Last(), for the UseItem of 102.
                run.Core.CharacterFilter.LogOff();
                run.Core.WriteChat("You already know that spell.");
                Assert.True(run.Said("All actions aborted."));
                Assert.Equal("UseItem 102 0", run.Host.Actions.Calls[run.Host.Actions.Calls.Count - 2]);
            }
        }

        [Fact]
        public void ChatRepliesAreEatenPerTheirFilters()
        {
            using (PluginRun run = new PluginRun())
            {
                // Scrivener lines are eaten at any time, but a learn message is eaten only while a
                // learn run is going.
                Assert.True(run.Core.WriteChat("Scrivener of Dereth says hello"));
                Assert.False(run.Core.WriteChat("You learn the Flame Bolt VII spell."));
                run.Click("btnLearn");
                Assert.True(run.Core.WriteChat("You learn the Strength Self II spell."));
                run.Click("btnAbort");
                // With chkFilterAlways on, the destroyed-scroll message is eaten while idle,
                // unless chkFilterDestroy is cleared.
                run.Tick("chkFilterAlways", true);
                Assert.True(run.Core.WriteChat("The scroll is destroyed."));
                run.Tick("chkFilterDestroy", false);
                Assert.False(run.Core.WriteChat("The scroll is destroyed."));
            }
        }

        [Fact]
        public void ApproachingANewVendorIdentifiesItsScrolls()
        {
            using (PluginRun run = new PluginRun())
            {
                // Opening vendor 7000 asks for the ids of all four items it sells, in id order,
                // and opening it again later asks for none.
                run.Core.WorldFilter.OpenVendorById(7000);
                Assert.Equal(new[] { "RequestId 701", "RequestId 702", "RequestId 703", "RequestId 704" }, run.Host.Actions.Calls.Where(c => c.StartsWith("RequestId")));
                run.Tick("chkBuyAndLearn", false);
                run.Click("btnBuy");
                run.Click("btnAbort");
                run.Core.WorldFilter.OpenVendorById(7000);
                Assert.Equal(4, run.Host.Actions.Calls.Count(c => c.StartsWith("RequestId")));
            }
        }

        [Fact]
        public void BuyTakesWantedScrollsOneATickUntilPyrealsRunShort()
        {
            using (PluginRun run = new PluginRun())
            {
                // Buying needs an open vendor.
                run.Click("btnBuy");
                Assert.True(run.Said("You must open a vendor to use this feature."));
                run.Core.WorldFilter.OpenVendorById(7000);
                run.Tick("chkUseTradeNotes", false);
                run.Tick("chkBuyAndLearn", false);
                run.Click("btnBuy");
                Assert.True(run.Said("Done scanning, found 2 unknown scrolls."));
                Assert.Equal("Buying", run.Status);
                // The 2600 ms wait lets the buy timer tick. Scroll 701 at 115 pyreals fits within
                // 3000 and is bought alone through clear, add and buy-all calls. Scroll 704 at
                // 4600 does not fit, and that ends the shopping with the status back at Idle.
                run.Wait(2600);
                Assert.Equal(new[] { "VendorClearBuyList", "VendorAddBuyList 701 1", "VendorBuyAll" }, run.Host.Actions.Calls.Where(c => c.StartsWith("VendorAdd") || c.StartsWith("VendorClear") || c.StartsWith("VendorBuy")));
                Assert.True(run.Said("Not enough pyreals to buy more. Need 4600, but you only have 3000."));
                Assert.True(run.Said("Done shopping."));
                Assert.Equal("Idle", run.Status);
            }
        }

        [Fact]
        public void BuyAndLearnLearnsOnceTheShoppingEnds()
        {
            using (PluginRun run = new PluginRun())
            {
                run.Core.WorldFilter.OpenVendorById(7000);
                run.Tick("chkUseTradeNotes", false);
                // Buy-and-learn is left at its default, on, so once shopping ends the run starts
                // learning from 101 and never says Done shopping.
                run.Click("btnBuy");
                run.Wait(2600);
                Assert.Equal("UseItem 101 0", run.Host.Actions.Calls.Last());
                Assert.False(run.Said("Done shopping."));
                Assert.Equal("Learning", run.Status);
            }
        }

        [Fact]
        public void BuySellsATradeNoteForTheShortfall()
        {
            using (PluginRun run = new PluginRun())
            {
                run.Core.WorldFilter.OpenVendorById(7000);
                run.Click("btnBuy");
                run.Wait(2600);
                run.Click("btnAbort");
                // With trade notes left on, the 1600 pyreals short for 704 lead to selling note
                // stack 202 right after VendorBuyAll.
                Assert.Equal(new[] { "VendorClearSellList", "VendorAddSellList 202", "VendorSellAll" }, run.Host.Actions.Calls.SkipWhile(c => c != "VendorBuyAll").Skip(1).Take(3));
            }
        }

        [Fact]
        public void BuySplitsANoteStackTooLargeForTheFreeSlots()
        {
            // Six free slots hold 150000 pyreals: too little for a 400000 stack, enough for one
            // 100000 note of it.
            using (PluginRun run = new PluginRun(core => PluginCoreTests.FillPack(core, 90, 400000, 4)))
            {
                // The split is done by selecting stack 202, setting the selected count to 1 and
                // moving it, and nothing is sold.
                run.Core.WorldFilter.OpenVendorById(7000);
                run.Click("btnBuy");
                run.Wait(2600);
                run.Click("btnAbort");
                Assert.True(run.Said("Splitting Trade Note (5,000), so can sell at 100000"));
                Assert.Equal(new[] { "SelectItem 202", "SelectedStackCount 1", "MoveItem 202 5000 101 False" }, run.Host.Actions.Calls.SkipWhile(c => !c.Contains("Splitting")).Skip(1).Take(3));
                Assert.DoesNotContain("VendorSellAll", run.Host.Actions.Calls);
            }
        }

        [Fact]
        public void BuyRefusesAFullPackUnlessItLearnsToFreeIt()
        {
            using (PluginRun run = new PluginRun(core => PluginCoreTests.FillPack(core, 96, 10000, 2)))
            {
                run.Core.WorldFilter.OpenVendorById(7000);
                run.Tick("chkBuyAndLearn", false);
                run.Click("btnBuy");
                Assert.True(run.Said("Your main pack is full, please free some slots and try again."));
                Assert.Equal("Idle", run.Status);
                run.Tick("chkBuyAndLearn", true);
                run.Click("btnBuy");
                Assert.True(run.Said("More unknown spells than available pack slots. Buying all scrolls might not work."));
                run.Wait(1300);
                Assert.Equal("UseItem 101 0", run.Host.Actions.Calls.Last());
            }
        }

        [Fact]
        public void MissingSpellsAreListedAndExported()
        {
            using (PluginRun run = new PluginRun())
            {
                // Each row reads as icon id and text, through Rows. Friendly names show level
                // numbers; clearing chkNeed8 drops the level 8 spell, and clearing friendly names
                // shows the plain Name.
                run.Click("btnNeedPopulate");
                Assert.Equal(new[] { "1370 Flame Bolt 7", "1360 Heal Self 8", "1340 Melee Defense Mastery Self 7" }, PluginCoreTests.Rows(run));
                run.Tick("chkNeed8", false);
                run.Tick("chkNeedFriendlyNames", false);
                Assert.Equal(new[] { "1370 Flame Bolt VII", "1340 Swordsman's Gift" }, PluginCoreTests.Rows(run));
                // The TXT export writes one line per row as Name [FriendlyName], and both export
                // files are named after the character and lvl7.
                run.Click("btnNeedExportTXT");
                run.Click("btnNeedExportXML");
                Assert.Equal(new[] { "Flame Bolt VII [Flame Bolt 7]", "Swordsman's Gift [Melee Defense Mastery Self 7]" }, File.ReadAllLines(PluginRun.Files + "/exports/MissingSpells.Local Tester lvl7.txt"));
                Assert.Contains("<Name>Swordsman's Gift</Name>", File.ReadAllText(PluginRun.Files + "/exports/MissingSpells.Local Tester lvl7.xml"));
            }
        }

        [Fact]
        public void CreatureSelfBuffsAreListedOnlyForTrainedSkills()
        {
            // Melee Defense is untrained before loading, so its self buff is missing from the
            // rows. The first check follows only a tick, with no click on btnNeedPopulate.
            using (PluginRun run = new PluginRun(core => core.CharacterFilter.Skills[CharFilterSkillType.MeleeDefense].Training = TrainingType.Untrained))
            {
                run.Tick("chkNeedFriendlyNames", false);
                Assert.Equal(new[] { "1370 Flame Bolt VII", "1360 Incantation of Heal Self" }, PluginCoreTests.Rows(run));
                // A skill specialized after login takes effect at the next populate, where its
                // buff comes first.
                run.Core.CharacterFilter.Skills[CharFilterSkillType.Alchemy].Training = TrainingType.Specialized;
                run.Click("btnNeedPopulate");
                Assert.Equal("1341 Alchemist's Gift", PluginCoreTests.Rows(run)[0]);
                // Clearing chkFilterCrap lists the Melee Defense buff again, though the skill
                // stays untrained.
                run.Tick("chkFilterCrap", false);
                Assert.Contains("1340 Swordsman's Gift", PluginCoreTests.Rows(run));
            }
        }

        [Fact]
        public void Sr3CommandsWriteTheirFilesAndCountMoney()
        {
            using (PluginRun run = new PluginRun())
            {
                // Each listed word is eaten, while an unknown word and a bare /sr3 are not.
                foreach (string word in new[] { "dumptable", "dumpbook", "dumpids", "dumpinfo", "countmoney" })
                {
                    Assert.True(run.Core.TypeText("/sr3 " + word));
                }
                Assert.True(run.Said("You have 3000 pyreals."));
                Assert.False(run.Core.TypeText("/sr3 dumpall"));
                Assert.False(run.Core.TypeText("/sr3"));
                string exports = PluginRun.Files + "/exports/";
                // spellids lists the known spell ids one per line. The other files are checked by
                // counting SpellInfo entries: 4 in the spellbook and in item spells, and 13 in the
                // full table and in spell info.
                Assert.Equal(new[] { "2", "20", "40", "50" }, File.ReadAllLines(exports + "spellids Local Tester.txt"));
                Assert.Equal(4, PluginCoreTests.Count(exports + "spellbook Local Tester.xml", "<SpellInfo>"));
                Assert.Equal(13, PluginCoreTests.Count(exports + "fullspelltable.xml", "<SpellInfo>"));
                Assert.Equal(13, PluginCoreTests.Count(exports + "spellinfo.xml", "<SpellInfo>"));
                Assert.True(run.Core.TypeText("/sr3 dumpitemspells"));
                Assert.Equal(4, PluginCoreTests.Count(exports + "itemspells.xml", "<SpellInfo>"));
            }
        }

        [Fact]
        public void SpellInfoFileInThePluginFolderComesFirst()
        {
            using (PluginRun run = new PluginRun())
            {
                // A spellinfo.xml written into the plug-in folder after login still wins at the
                // next populate: spell 51 then shows icon 9 and its FriendlyName in the third row.
                File.WriteAllText(run.Folder + "/spellinfo.xml", "<ArrayOfSpellInfo><SpellInfo><Id>51</Id><IconId>9</IconId><Level>7</Level><Name>Old Bolt</Name><FriendlyName>Old Bolt 7</FriendlyName><isLearnable>true</isLearnable></SpellInfo></ArrayOfSpellInfo>");
                run.Click("btnNeedPopulate");
                Assert.Equal("9 Old Bolt 7", PluginCoreTests.Rows(run)[2]);
            }
        }

        /// <summary>
        /// Adds stones with ids from 1000 upward into container 5000, so 90 items take ids 1000 to
        /// 1089. It then sets the first two Longs of item 202, the trade note stack, to noteValue
        /// and notes.
        /// </summary>
        private static void FillPack(Decal.Adapter.CoreManager core, int items, int noteValue, int notes)
        {
            for (int i = 0; i < items; i++)
            {
                core.WorldFilter.Inventory.Add(new WorldObject { Id = 1000 + i, Name = "Stone", Container = 5000 });
            }
            WorldObject note = core.WorldFilter.Inventory.Find(wo => wo.Id == 202);
            note.Longs[0].Value = noteValue;
            note.Longs[1].Value = notes;
        }

        /// <summary>
        /// Column 0 of each row is a picture box and column 1 a static text, so a row reads as its
        /// portal image id, a space and its text.
        /// </summary>
        private static string[] Rows(PluginRun run)
        {
            HudList list = (HudList) run.View["lstNeed"];
            return Enumerable.Range(0, list.RowCount).Select(i => ((HudPictureBox) list[i][0]).Image.PortalImageId + " " + ((HudStaticText) list[i][1]).Text).ToArray();
        }

        /// <summary>
        /// Counts occurrences by splitting on text: a file holding two SpellInfo tags splits into
        /// three parts, giving 2.
        /// </summary>
        private static int Count(string file, string text)
        {
            return File.ReadAllText(file).Split(new[] { text }, System.StringSplitOptions.None).Length - 1;
        }
    }
}
