/*
 * A Decal plugin that reads spell scrolls. It learns unknown scrolls from the character's packs,
 * buys unknown scrolls from an open vendor, lists learnable spells the character lacks, and writes
 * spell data to XML or text exports. Startup wires up world, character and chat events and builds
 * the view, but settings are loaded per server and character only at LoginComplete. Learning and
 * buying run as a step-by-step state machine over the shared flags active and abort and the queues
 * scrollsToLearn and scrollsToBuy. Each scroll use or purchase waits for a game reply (chat text,
 * a spellbook change or a one-second timer tick) before the next step, and setIdle resets all of
 * that state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

using MyClasses.MetaViewWrappers;

using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Decal.Filters;

namespace ScrollReader3
{
	/// <summary>
	/// One instance holds all plugin state; UI handlers, game events and the buy timer all read and
	/// change the same flags, queues and caches declared below.
	/// </summary>
	[FriendlyName("ScrollReader3")]
	public class PluginCore : PluginBase
	{
		/// <summary>
		/// Used both as the chat prefix in writeToChat and as the last folder name in
		/// settingsFolder, so changing it moves where settings and exports live.
		/// </summary>
		private static string PLUGIN_NAME = "ScrollReader3";
		/// <summary>
		/// Passed as the chat colour to Host.Actions.AddChatText by the one-argument writeToChat,
		/// which every message in this class goes through.
		/// </summary>
		private static int COLOR_INFO = 4;

		/// <summary>
		/// Texts shown in txtStatus; setIdle writes STATUS_IDLE, learnNext writes Learning or
		/// Aborting, and buying writes STATUS_BUYING.
		/// </summary>
		private static string STATUS_ABORTING = "Aborting";
		private static string STATUS_IDLE = "Idle";
		private static string STATUS_LEARNING = "Learning";
		private static string STATUS_SCANNING = "Scanning";
		private static string STATUS_BUYING = "Buying";

		private static string OUT_F_ALL_ABORTED = "All actions aborted.";
		private static string OUT_F_FINISHED_LEARNING = "Finished learning.";
		private static string OUT_F_INIT_DONE = "Init done.";

		/// <summary>
		/// Every file path here is built by string concatenation with this backslash rather than
		/// Path.Combine.
		/// </summary>
		private static string DIR_SEP = @"\";
		private static string FILENAME_ERRORLOG = "errorLog.txt";
		/// <summary>
		/// Read from base.Path by loadKnownSpellInfo, while saveSpellInfo writes a file of the same
		/// name into exportFolder through saveSpellListXML.
		/// </summary>
		private static string FILENAME_KSI = "spellinfo.xml";
		private static string FOLDERNAME_EXPORTS = "exports";

		/// <summary>
		/// Captures the skill name from creature self-buff descriptions such as "Increases the
		/// caster's Sword skill by 10 points.", giving "Sword" in the skill group;
		/// populateMissingSpells uses it to skip buffs for untrained skills.
		/// </summary>
		private static Regex CRITTER_SELF_DESC = new Regex(@"Increases the caster's (?<skill>[a-zA-Z0-9 ]+) skill by \d+ points.");

		/// <summary>
		/// Largest pyreal count assumed to fit in one pack slot; sellTradeNotes multiplies free
		/// slots by it to decide whether the coins from a sale will fit.
		/// </summary>
		private const int PYREAL_STACKSIZE = 25000;

		/// <summary>
		/// Named timers created lazily by createTimer; only BUYTIMER is used, and setIdle and
		/// disposeAllTimer stop them by name.
		/// </summary>
		private Dictionary<String, System.Windows.Forms.Timer> timer = new Dictionary<String, System.Windows.Forms.Timer>();
		private static string BUYTIMER = "buyTimer";

		/// <summary>
		/// Stays null until loadSettings runs at LoginComplete; every checkbox handler and most
		/// commands write into or read from this object.
		/// </summary>
		public PluginSettings pluginSettings;

		/// <summary>
		/// Spell info computed from the client's spell and component tables, filled lazily by
		/// getSpellInfo and kept for the plugin's lifetime.
		/// </summary>
		private Dictionary<int, SpellInfo> spellInfoCache;
		/// <summary>
		/// Spell info read from spellinfo.xml; getSpellInfo prefers these entries over computed
		/// ones for the same id.
		/// </summary>
		private Dictionary<int, SpellInfo> knownSpellInfo;
		/// <summary>
		/// Object ids of scrolls in the player's packs still to be used, consumed from the front by
		/// learnNext.
		/// </summary>
		private List<int> scrollsToLearn;
		/// <summary>
		/// Vendor item ids still to buy, consumed from the front by buyNext; the ids key into the
		/// dictionary from vendorCache.getVendorInventory.
		/// </summary>
		private List<int> scrollsToBuy;

		/// <summary>
		/// Set by the Abort button, logoff and shutdown; learnNext and scanInventoryDone test it
		/// and stop, and setIdle clears it again.
		/// </summary>
		private bool abort;
		/// <summary>
		/// True while a learn or buy run is in progress; chat and spellbook handlers only drive
		/// learnNext while it is set.
		/// </summary>
		private bool active;
		private bool DEBUG = false;

		private FileService fileService;
		private VendorCache vendorCache;

		/// <summary>
		/// Learnable missing spells keyed by display name; the sorted dictionary keeps the Need
		/// list and the exports in alphabetical order.
		/// </summary>
		private SortedDictionary<String, SpellInfo> missingSpellInfo;
		/// <summary>
		/// Spell id to display name for the entries in missingSpellInfo, filled at the same time.
		/// </summary>
		private Dictionary<int, String> missingSpellNames;

		#region initWorldFilter
		/// <summary>
		/// Subscribes only to ApproachVendor; destroyWorldFilter removes that same handler at
		/// shutdown.
		/// </summary>
		private void initWorldFilter()
		{
			base.Core.WorldFilter.ApproachVendor += new EventHandler<ApproachVendorEventArgs>(WorldFilter_ApproachVendor);
		}

		private void WorldFilter_AcceptTrade(object sender, AcceptTradeEventArgs e)
		{ }

		private void WorldFilter_AddTradeItem(object sender, AddTradeItemEventArgs e)
		{ }

		private void WorldFilter_ApproachVendor(object sender, ApproachVendorEventArgs e)
		{
			// Vendors already held in vendorCache are skipped, so identify requests are sent only
			// the first time a merchant's inventory is seen in a session.
			if (!vendorCache.contains(e.MerchantId))
			{
				foreach (WorldObject wo in e.Vendor)
				{
					if (wo.ObjectClass == ObjectClass.Scroll)
					{
						// Asks the server to identify each scroll the vendor sells so its details
						// become available to the plugin.
						base.Host.Actions.RequestId(wo.Id);
					}
				}
			}
		}

		private void WorldFilter_ChangeObject(object sender, ChangeObjectEventArgs e)
		{ }

		private void WorldFilter_CreateObject(object sender, CreateObjectEventArgs e)
		{ }

		private void WorldFilter_DeclineTrade(object sender, DeclineTradeEventArgs e)
		{ }

		private void WorldFilter_EndTrade(object sender, EndTradeEventArgs e)
		{ }

		private void WorldFilter_EnterTrade(object sender, EnterTradeEventArgs e)
		{ }

		private void WorldFilter_FailToAddTradeItem(object sender, FailToAddTradeItemEventArgs e)
		{ }

		private void WorldFilter_FailToCompleteTrade(object sender, EventArgs e)
		{ }

		private void WorldFilter_MoveObject(object sender, MoveObjectEventArgs e)
		{ }

		private void WorldFilter_ReleaseDone(object sender, EventArgs e)
		{ }

		private void WorldFilter_ReleaseObject(object sender, ReleaseObjectEventArgs e)
		{ }

		private void WorldFilter_ResetTrade(object sender, ResetTradeEventArgs e)
		{ }

		private void destroyWorldFilter()
		{
			base.Core.WorldFilter.ApproachVendor -= new EventHandler<ApproachVendorEventArgs>(WorldFilter_ApproachVendor);
		}
		#endregion

		#region initCharStats
		/// <summary>
		/// Subscribes the three character events the plugin reacts to; destroyCharStats must remove
		/// exactly the same handlers.
		/// </summary>
		private void initCharStats()
		{
			base.Core.CharacterFilter.SpellbookChange += new EventHandler<SpellbookEventArgs>(CharacterFilter_SpellbookChange);
			base.Core.CharacterFilter.Logoff += new EventHandler<LogoffEventArgs>(CharacterFilter_Logoff);
			base.Core.CharacterFilter.LoginComplete += new EventHandler(CharacterFilter_LoginComplete);
		}

		private void destroyCharStats()
		{
			base.Core.CharacterFilter.SpellbookChange -= new EventHandler<SpellbookEventArgs>(CharacterFilter_SpellbookChange);
			base.Core.CharacterFilter.Logoff -= new EventHandler<LogoffEventArgs>(CharacterFilter_Logoff);
			base.Core.CharacterFilter.LoginComplete -= new EventHandler(CharacterFilter_LoginComplete);
		}

		private void CharacterFilter_ActionComplete(object sender, EventArgs e)
		{ }

		private void CharacterFilter_SpellCast(object sender, SpellCastEventArgs e)
		{ }

		private void CharacterFilter_ChangeEnchantments(object sender, ChangeEnchantmentsEventArgs e)
		{ }

		private void CharacterFilter_ChangeFellowship(object sender, ChangeFellowshipEventArgs e)
		{ }

		private void CharacterFilter_ChangePlayer(object sender, ChangePlayerEventArgs e)
		{ }

		private void CharacterFilter_ChangePortalMode(object sender, ChangePortalModeEventArgs e)
		{ }

		private void CharacterFilter_ChangeSettings(object sender, SettingsEventArgs e)
		{ }

		private void CharacterFilter_ChangeShortcut(object sender, ChangeShortcutEventArgs e)
		{ }

		private void CharacterFilter_ChangeSpellbar(object sender, ChangeSpellbarEventArgs e)
		{ }

		private void CharacterFilter_ChangeVital(object sender, ChangeVitalEventArgs e)
		{ }

		private void CharacterFilter_ChangeExperience(object sender, ChangeExperienceEventArgs e)
		{ }

		private void CharacterFilter_Death(object sender, DeathEventArgs e)
		{ }

		private void CharacterFilter_Login(object sender, LoginEventArgs e)
		{ }

		private void CharacterFilter_LoginComplete(object sender, EventArgs e)
		{
			// Settings must load first: settingsFile depends on the character's server and name,
			// which are only known after login, and initChks inside loadSettings needs
			// pluginSettings.
			loadSettings();
			writeToChat(OUT_F_INIT_DONE);
			setIdle();
		}

		private void CharacterFilter_Logoff(object sender, LogoffEventArgs e)
		{
			// Stops any learn or buy run before the settings for this character are written.
			abort = true;
			saveSettings();
		}

		private void CharacterFilter_SpellbookChange(object sender, SpellbookEventArgs e)
		{
			try
			{
				// A newly added spell means the last scroll use succeeded, so the next scroll is
				// used; while purchases are still queued the buy timer drives progress instead.
				if (e.Type == AddRemoveEventType.Add && active && scrollsToBuy.Count < 1)
				{
					learnNext();
				}
			}
			catch (Exception ex) { ErrorLogging.LogError(errorLogFile, ex); }
		}

		private void CharacterFilter_StatusMessage(object sender, StatusMessageEventArgs e)
		{ }
		#endregion

		#region I/O

		#region minor i/o
		/// <summary>
		/// Creates the export folder when missing, then loads this character's settings and mirrors
		/// them onto the checkboxes.
		/// </summary>
		private void loadSettings()
		{
			try
			{
				// A failure creating the folder is only logged, so settings still load and later
				// exports fail individually inside their own try blocks.
				if (!System.IO.Directory.Exists(exportFolder))
				{
					System.IO.Directory.CreateDirectory(exportFolder);
				}
			}
			catch (Exception ex) { ErrorLogging.LogError(errorLogFile, ex); }
			pluginSettings = PluginSettings.load(settingsFile, errorLogFile);
			initChks();
		}

		private void saveSettings()
		{
			pluginSettings.save(settingsFile, errorLogFile);
		}
		#endregion

		#region spell info
		/// <summary>
		/// Resolves a spell id to its SpellInfo, loading spellinfo.xml on first use; entries from
		/// that file win, otherwise info is computed once from the FileService tables and cached,
		/// so repeated lookups return the same object.
		/// </summary>
		private SpellInfo getSpellInfo(int spellId)
		{
			if (spellInfoCache == null)
			{
				spellInfoCache = new Dictionary<int, SpellInfo>();
				knownSpellInfo = loadKnownSpellInfo();
			}
			if (knownSpellInfo.ContainsKey(spellId))
			{
				return knownSpellInfo[spellId];
			}
			if (!spellInfoCache.ContainsKey(spellId))
			{
				SpellInfo sp = new SpellInfo();
				sp.Id = spellId;
				// setAdvancedValues fills the derived fields from the id using the client spell
				// and component tables.
				sp.setAdvancedValues(fileService.SpellTable, fileService.ComponentTable);
				spellInfoCache.Add(spellId, sp);
			}
			return spellInfoCache[spellId];
		}

		/// <summary>
		/// Reads spellinfo.xml from the plugin folder as a serialized List of SpellInfo and returns
		/// it indexed by Id; a missing file gives an empty map.
		/// </summary>
		public Dictionary<int, SpellInfo> loadKnownSpellInfo()
		{
			List<SpellInfo> l = new List<SpellInfo>();
			try
			{
				string fileName = base.Path + DIR_SEP + FILENAME_KSI;
				if (System.IO.File.Exists(fileName))
				{
					using (System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
					{
						XmlSerializer serializer = new XmlSerializer(typeof(List<SpellInfo>));
						l = (List<SpellInfo>)serializer.Deserialize(fs);
						fs.Close();
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLogging.LogError(errorLogFile, ex);
				// On a read or parse failure l still holds the empty list created above, so the
				// result is an empty map and every spell falls back to computed info.
				if (l == null)
				{
					l = new List<SpellInfo>();
				}
			}
			Dictionary<int, SpellInfo> returnValue = new Dictionary<int, SpellInfo>();
			foreach (SpellInfo si in l)
			{
				returnValue.Add(si.Id, si);
			}
			return returnValue;
		}

		/// <summary>
		/// Flattens missingSpellInfo into a list in its key order, so exports come out sorted by
		/// display name; an unpopulated map gives an empty list.
		/// </summary>
		private List<SpellInfo> missingSpellList()
		{
			List<SpellInfo> l = new List<SpellInfo>();
			if (missingSpellInfo != null)
			{
				foreach (KeyValuePair<String, SpellInfo> kvp in missingSpellInfo)
				{
					l.Add(kvp.Value);
				}
			}
			return l;
		}

		/// <summary>
		/// Builds a SpellInfo for every id in the client spell table, adding only ids that
		/// spellinfo.xml lacks, then marks each spell this character knows as learnable and exports
		/// the whole set.
		/// </summary>
		private void saveSpellInfo()
		{
			if (knownSpellInfo == null)
			{
				knownSpellInfo = loadKnownSpellInfo();
			}
			SpellTable spellTable = fileService.SpellTable;
			int i;
			for (i = 0; i < spellTable.Length; i++)
			{
				if (!knownSpellInfo.ContainsKey(spellTable[i].Id))
				{
					SpellInfo sinfo = new SpellInfo();
					sinfo.Id = spellTable[i].Id;
					sinfo.setAdvancedValues(fileService.SpellTable, fileService.ComponentTable);
					knownSpellInfo.Add(sinfo.Id, sinfo);
				}
				if (base.Core.CharacterFilter.IsSpellKnown(spellTable[i].Id))
				{
					// Only ever sets isLearnable to true; entries loaded from the file with true
					// stay true even when this character does not know the spell.
					knownSpellInfo[spellTable[i].Id].isLearnable = true;
				}
			}
			List<SpellInfo> values = new List<SpellInfo>(knownSpellInfo.Values);
			saveSpellListXML(values, FILENAME_KSI);
		}

		/// <summary>
		/// Exports SpellInfo for every entry of the client spell table to fullspelltable.xml in the
		/// export folder.
		/// </summary>
		private void saveSpellTable()
		{
			List<SpellInfo> values = new List<SpellInfo>();
			SpellTable spelltable = fileService.SpellTable;
			for (int i = 0; i < spelltable.Length; i++)
			{
				values.Add(getSpellInfo(spelltable[i].Id));
			}
			saveSpellListXML(values, "fullspelltable.xml");
		}

		/// <summary>
		/// Exports spells that look like item-only spells to itemspells.xml, judged by level and
		/// name prefix.
		/// </summary>
		private void saveItemSpells()
		{
			List<SpellInfo> values = new List<SpellInfo>();
			SpellTable spelltable = fileService.SpellTable;
			for (int i = 0; i < spelltable.Length; i++)
			{
				SpellInfo si = getSpellInfo(spelltable[i].Id);
				// Kept are level 0, levels above 5, and names starting with Minor, Moderate, Major
				// or Epic, all only when the school id is not 1.
				if ((si.Level == 0 || si.Level > 5 ||
					si.Name.StartsWith("Minor ") || si.Name.StartsWith("Moderate ") ||
					si.Name.StartsWith("Major ") || si.Name.StartsWith("Epic ")) &&
					si.SchoolId != 1) // war
				{
					values.Add(si);
				}
			}
			saveSpellListXML(values, "itemspells.xml");
		}

		/// <summary>
		/// Exports SpellInfo for each spell this character knows to a file named after server and
		/// character.
		/// </summary>
		private void saveSpellBook()
		{
			List<SpellInfo> values = new List<SpellInfo>();
			SpellTable spelltable = fileService.SpellTable;
			for (int i = 0; i < spelltable.Length; i++)
			{
				if (base.Core.CharacterFilter.IsSpellKnown(spelltable[i].Id))
				{
					values.Add(getSpellInfo(spelltable[i].Id));
				}
			}
			saveSpellListXML(values, string.Format("spellbook {0} {1}.xml", base.Core.CharacterFilter.Server, base.Core.CharacterFilter.Name));
		}

		/// <summary>
		/// Writes the id of each known spell, one per line, to a text file named after server and
		/// character in the export folder.
		/// </summary>
		private void saveSpellIds()
		{
			try
			{
				string exportFilename = exportFolder + DIR_SEP + string.Format("spellids {0} {1}.txt", base.Core.CharacterFilter.Server, base.Core.CharacterFilter.Name);
				using (StreamWriter sw = new StreamWriter(exportFilename))
				{
					sw.AutoFlush = true;
					SpellTable spelltable = fileService.SpellTable;
					for (int i = 0; i < spelltable.Length; i++)
					{
						if (base.Core.CharacterFilter.IsSpellKnown(spelltable[i].Id))
						{
							sw.WriteLine(string.Format("{0}", spelltable[i].Id));
						}
					}
					sw.Close();
				}
			}
			catch (Exception ex) { ErrorLogging.LogError(errorLogFile, ex); }
		}

		private void saveSpellListXML()
		{
			// Both export buttons build the name from baseSpellListName, which ends in a dot, so
			// appending "xml" or "txt" completes the extension.
			saveSpellListXML(missingSpellList(), baseSpellListName() + "xml");
		}

		/// <summary>
		/// Serializes any SpellInfo list to exportFolder plus filename; errors such as a missing
		/// folder or a locked file are logged and the export is skipped.
		/// </summary>
		private void saveSpellListXML(List<SpellInfo> l, string filename)
		{
			try
			{
				string exportFilename = exportFolder + DIR_SEP + filename;
				using (StreamWriter sw = new StreamWriter(exportFilename))
				{
					XmlSerializer serializer = new XmlSerializer(typeof(List<SpellInfo>));
					sw.AutoFlush = true;
					serializer.Serialize(sw, l);
					sw.Close();
				}
			}
			catch (Exception ex) { ErrorLogging.LogError(errorLogFile, ex); }
		}

		private void saveSpellListTXT()
		{
			saveSpellListTXT(missingSpellList(), baseSpellListName() + "txt");
		}

		/// <summary>
		/// Writes one line per spell, with the friendly name in brackets when one is set, for
		/// example "Name [Friendly]".
		/// </summary>
		private void saveSpellListTXT(List<SpellInfo> l, string filename)
		{
			try
			{
				string exportFilename = exportFolder + DIR_SEP + filename;
				using (StreamWriter sw = new StreamWriter(exportFilename))
				{
					sw.AutoFlush = true;
					foreach (SpellInfo si in l)
					{
						if (String.Empty.Equals(si.FriendlyName))
						{
							sw.WriteLine(si.Name);
						}
						else
						{
							sw.WriteLine(string.Format("{0} [{1}]", si.Name, si.FriendlyName));
						}
					}
					sw.Close();
				}
			}
			catch (Exception ex) { ErrorLogging.LogError(errorLogFile, ex); }
		}

		/// <summary>
		/// Builds the common export name, such as "MissingSpells.Server Char lvl7and8." when both
		/// need7 and need8 are set; with neither set the level part is empty and a double space
		/// remains before the dot.
		/// </summary>
		private string baseSpellListName()
		{
			string levels = string.Empty;
			if (pluginSettings.need7 && pluginSettings.need8) { levels = "lvl7and8"; }
			else if (pluginSettings.need7) { levels = "lvl7"; }
			else if (pluginSettings.need8) { levels = "lvl8"; }
			return string.Format("MissingSpells.{0} {1} {2}.", base.Core.CharacterFilter.Server, base.Core.CharacterFilter.Name, levels);
		}
		#endregion

		#region chat intercepts and plugin chat
		/// <summary>
		/// Hooks chat output and typed command lines; destroyChatEvents must unhook the same two
		/// handlers.
		/// </summary>
		private void initChatEvents()
		{
			base.Core.ChatBoxMessage += new EventHandler<ChatTextInterceptEventArgs>(Core_ChatBoxMessage);
			base.Core.CommandLineText += new EventHandler<ChatParserInterceptEventArgs>(Core_CommandLineText);
		}

		private void Core_CommandLineText(object sender, ChatParserInterceptEventArgs e)
		{
			// Only text starting with "/sr3 " and its trailing space is handled, so a bare "/sr3"
			// passes through untouched.
			if (e.Text.StartsWith("/sr3 "))
			{
				try
				{
					// Substring(4) keeps the text after "/sr3", so "/sr3 dumpbook" gives "
					// dumpbook", which Trim turns into "dumpbook"; unknown subcommands are not
					// eaten and reach the game.
					string cmd = e.Text.Substring(4).Trim();
					if (cmd.Equals("dumptable"))
					{ e.Eat = true; saveSpellTable(); }
					else if (cmd.Equals("dumpbook"))
					{ e.Eat = true; saveSpellBook(); }
					else if (cmd.Equals("dumpids"))
					{ e.Eat = true; saveSpellIds(); }
					else if (cmd.Equals("dumpinfo"))
					{ e.Eat = true; saveSpellInfo(); }
					else if (cmd.Equals("dumpitemspells"))
					{ e.Eat = true; saveItemSpells(); }
					else if (cmd.Equals("countmoney"))
					{ e.Eat = true; writeToChat(string.Format("You have {0} pyreals.", countPyreals())); }
				}
				catch (Exception ex) { ErrorLogging.LogError(errorLogFile, ex); }
			}
		}

		/// <summary>
		/// Watches the game's replies to scroll use: failure replies advance the learn queue, and
		/// each reply is hidden according to its filter setting while a run is active, aborting, or
		/// filterAlways is on.
		/// </summary>
		private void Core_ChatBoxMessage(object sender, ChatTextInterceptEventArgs e)
		{
			// Computed before any branch, so the hide decision uses the flags as they were when
			// the message arrived, even if learnNext or setIdle changes them below.
			bool intercept = abort || active || pluginSettings.filterAlways;

			// Cannot learn or already known means the scroll was not consumed into the spellbook,
			// so no SpellbookChange will arrive and the next scroll is started from here instead.
			if (e.Text.StartsWith("You are not skilled enough"))
			{
				if (active)
				{
					learnNext();
				}
				if (intercept)
				{
					e.Eat = pluginSettings.filterSkill;
				}
			}
			else if (e.Text.StartsWith("You already know that spell"))
			{
				if (active)
				{
					learnNext();
				}
				if (intercept)
				{
					e.Eat = pluginSettings.filterKnown;
				}
			}
			else if (e.Text.StartsWith("You learn the"))
			{
				// After an abort, the reply to the last scroll in flight is what finally returns
				// the plugin to idle.
				if (abort)
				{
					setIdle();
				}
				if (intercept)
				{
					e.Eat = pluginSettings.filterLearn;
				}
			}
			else if (e.Text.StartsWith("The scroll is destroyed"))
			{
				if (abort)
				{
					setIdle();
				}
				if (intercept)
				{
					e.Eat = pluginSettings.filterDestroy;
				}
			}

			else if (e.Text.Contains("Scrivener of"))
			{
				// Messages containing this text are hidden regardless of active, abort or the
				// filter settings.
				e.Eat = true;
			}
		}

		private void destroyChatEvents()
		{
			base.Core.ChatBoxMessage -= new EventHandler<ChatTextInterceptEventArgs>(Core_ChatBoxMessage);
			base.Core.CommandLineText -= new EventHandler<ChatParserInterceptEventArgs>(Core_CommandLineText);
		}

		/// <summary>
		/// Prefixes every message with the plugin name in brackets; failures to write to chat are
		/// logged rather than thrown.
		/// </summary>
		private void writeToChat(string message, int color)
		{
			try
			{
				base.Host.Actions.AddChatText("[" + PLUGIN_NAME + "] " + message, color);
			}
			catch (Exception ex) { ErrorLogging.LogError(errorLogFile, ex); }
		}

		private void writeToChat(string message)
		{
			writeToChat(message, COLOR_INFO);
		}
		#endregion

		#region getters for common file paths
		public string settingsFolder
		{
			// Resolves to the user's Documents folder, then "Decal Plugins", then the plugin name;
			// settings, the error log and exports all sit under it.
			get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + DIR_SEP + "Decal Plugins" + DIR_SEP + PLUGIN_NAME; }
		}
		public string exportFolder
		{
			get { return settingsFolder + DIR_SEP + FOLDERNAME_EXPORTS; }
		}
		public string errorLogFile
		{
			get { return settingsFolder + DIR_SEP + FILENAME_ERRORLOG; }
		}
		public string settingsFile
		{
			// One settings file per server and character, so this getter is only meaningful after
			// login.
			get { return settingsFolder + DIR_SEP + string.Format("{0} {1}.settings.xml", base.Core.CharacterFilter.Server, base.Core.CharacterFilter.Name); }
		}
		#endregion

		#endregion

		#region starting/stopping plugin
		protected override void Startup()
		{
			try
			{
				// Event handlers are attached before the view exists; setIdle writes to txtStatus,
				// so it has to run after ViewInit has bound the controls.
				initCharStats();
				initWorldFilter();
				initChatEvents();
				// FileService supplies the SpellTable and ComponentTable that all spell lookups
				// and exports read.
				fileService = base.Core.Filter<FileService>();
				vendorCache = new VendorCache(base.Host, base.Core.WorldFilter);
				ViewInit();
				setIdle();
			}
			catch (Exception ex) { ErrorLogging.LogError(errorLogFile, ex); }
		}

		/// <summary>
		/// Tears down the view first, then timers, so no buy tick fires against disposed controls;
		/// abort is raised before the events are unhooked.
		/// </summary>
		protected override void Shutdown()
		{
			try
			{
				ViewDestroy();
				disposeAllTimer();
				abort = true;
				destroyChatEvents();
				destroyCharStats();
				destroyWorldFilter();
			}
			catch (Exception ex) { ErrorLogging.LogError(errorLogFile, ex); }
		}
		#endregion

		#region gui stuff

		#region controls
		#region Control References

		private IView View;
		private IStaticText txtStatusLabel;
		private IStaticText txtStatus;
		private IButton btnAbort;
		private IStaticText txtLearnHeader1;
		private ICheckBox chkLearnCreature;
		private ICheckBox chkLearnItem;
		private ICheckBox chkLearnLife;
		private ICheckBox chkLearnWar;
		private IStaticText txtLearnHeader2;
		private ICheckBox chkLearnLvl1;
		private ICheckBox chkLearnLvl2;
		private ICheckBox chkLearnLvl3;
		private ICheckBox chkLearnLvl4;
		private ICheckBox chkLearnLvl5;
		private ICheckBox chkLearnLvl6;
		private ICheckBox chkLearnLvl7;
		private ICheckBox chkLearnRing;
		private ICheckBox chkLearnSpecial;
		private IButton btnLearn;
		private IStaticText txtBuyHeader1;
		private ICheckBox chkBuyCreature;
		private ICheckBox chkBuyItem;
		private ICheckBox chkBuyLife;
		private ICheckBox chkBuyWar;
		private IStaticText txtBuyHeader2;
		private ICheckBox chkBuyLvl1;
		private ICheckBox chkBuyLvl2;
		private ICheckBox chkBuyLvl3;
		private ICheckBox chkBuyLvl4;
		private ICheckBox chkBuyLvl5;
		private ICheckBox chkBuyLvl6;
		private IButton btnBuy;
		private ICheckBox chkBuyNoDebuffs;
		private ICheckBox chkBuyNoOtherBuffs;
		private ICheckBox chkBuyLearnableOnly;
		private ICheckBox chkBuyAndLearn;
		private ICheckBox chkUseTradeNotes;
		private ICheckBox chkNeedFriendlyNames;
		private IList lstNeed;
		private ICheckBox chkNeed7;
		private ICheckBox chkNeed8;
		private ICheckBox chkFilterCrap;
		private ICheckBox chkNeedCreature;
		private ICheckBox chkNeedItem;
		private ICheckBox chkNeedLife;
		private ICheckBox chkNeedWar;
		private ICheckBox chkNeedVoid;
		private IButton btnNeedExportXML;
		private IButton btnNeedPopulate;
		private IButton btnNeedExportTXT;
		private ICheckBox chkFilterSkill;
		private ICheckBox chkFilterKnown;
		private ICheckBox chkFilterLearn;
		private ICheckBox chkFilterDestroy;
		private ICheckBox chkFilterAlways;
		private IStaticText AboutText1;
		private IStaticText AboutText2;
		private IStaticText UseAtOwnRisk;
		private INotebook nbkMain;

		#endregion

		#region viewInit/viewDestroy
		private void ViewInit()
		{
			// Loads the view layout from the embedded resource with this name; every control name
			// below must exist in that layout or the cast and lookup fail.
			View = ViewSystemSelector.CreateViewResource(base.Host, "ScrollReader3.ViewXML.mainView.xml");

			#region bind references
			txtStatusLabel = (IStaticText)View["txtStatusLabel"];
			txtStatus = (IStaticText)View["txtStatus"];
			btnAbort = (IButton)View["btnAbort"];
			txtLearnHeader1 = (IStaticText)View["txtLearnHeader1"];
			chkLearnCreature = (ICheckBox)View["chkLearnCreature"];
			chkLearnItem = (ICheckBox)View["chkLearnItem"];
			chkLearnLife = (ICheckBox)View["chkLearnLife"];
			chkLearnWar = (ICheckBox)View["chkLearnWar"];
			txtLearnHeader2 = (IStaticText)View["txtLearnHeader2"];
			chkLearnLvl1 = (ICheckBox)View["chkLearnLvl1"];
			chkLearnLvl2 = (ICheckBox)View["chkLearnLvl2"];
			chkLearnLvl3 = (ICheckBox)View["chkLearnLvl3"];
			chkLearnLvl4 = (ICheckBox)View["chkLearnLvl4"];
			chkLearnLvl5 = (ICheckBox)View["chkLearnLvl5"];
			chkLearnLvl6 = (ICheckBox)View["chkLearnLvl6"];
			chkLearnLvl7 = (ICheckBox)View["chkLearnLvl7"];
			chkLearnRing = (ICheckBox)View["chkLearnRing"];
			chkLearnSpecial = (ICheckBox)View["chkLearnSpecial"];
			btnLearn = (IButton)View["btnLearn"];
			txtBuyHeader1 = (IStaticText)View["txtBuyHeader1"];
			chkBuyCreature = (ICheckBox)View["chkBuyCreature"];
			chkBuyItem = (ICheckBox)View["chkBuyItem"];
			chkBuyLife = (ICheckBox)View["chkBuyLife"];
			chkBuyWar = (ICheckBox)View["chkBuyWar"];
			txtBuyHeader2 = (IStaticText)View["txtBuyHeader2"];
			chkBuyLvl1 = (ICheckBox)View["chkBuyLvl1"];
			chkBuyLvl2 = (ICheckBox)View["chkBuyLvl2"];
			chkBuyLvl3 = (ICheckBox)View["chkBuyLvl3"];
			chkBuyLvl4 = (ICheckBox)View["chkBuyLvl4"];
			chkBuyLvl5 = (ICheckBox)View["chkBuyLvl5"];
			chkBuyLvl6 = (ICheckBox)View["chkBuyLvl6"];
			btnBuy = (IButton)View["btnBuy"];
			chkBuyNoDebuffs = (ICheckBox)View["chkBuyNoDebuffs"];
			chkBuyNoOtherBuffs = (ICheckBox)View["chkBuyNoOtherBuffs"];
			chkBuyLearnableOnly = (ICheckBox)View["chkBuyLearnableOnly"];
			chkBuyAndLearn = (ICheckBox)View["chkBuyAndLearn"];
			chkUseTradeNotes = (ICheckBox)View["chkUseTradeNotes"];
			chkNeedFriendlyNames = (ICheckBox)View["chkNeedFriendlyNames"];
			lstNeed = (IList)View["lstNeed"];
			chkNeed7 = (ICheckBox)View["chkNeed7"];
			chkNeed8 = (ICheckBox)View["chkNeed8"];
			chkFilterCrap = (ICheckBox)View["chkFilterCrap"];
			chkNeedCreature = (ICheckBox)View["chkNeedCreature"];
			chkNeedItem = (ICheckBox)View["chkNeedItem"];
			chkNeedLife = (ICheckBox)View["chkNeedLife"];
			chkNeedWar = (ICheckBox)View["chkNeedWar"];
			chkNeedVoid = (ICheckBox)View["chkNeedVoid"];
			btnNeedExportXML = (IButton)View["btnNeedExportXML"];
			btnNeedPopulate = (IButton)View["btnNeedPopulate"];
			btnNeedExportTXT = (IButton)View["btnNeedExportTXT"];
			chkFilterSkill = (ICheckBox)View["chkFilterSkill"];
			chkFilterKnown = (ICheckBox)View["chkFilterKnown"];
			chkFilterLearn = (ICheckBox)View["chkFilterLearn"];
			chkFilterDestroy = (ICheckBox)View["chkFilterDestroy"];
			chkFilterAlways = (ICheckBox)View["chkFilterAlways"];
			AboutText1 = (IStaticText)View["AboutText1"];
			AboutText2 = (IStaticText)View["AboutText2"];
			UseAtOwnRisk = (IStaticText)View["UseAtOwnRisk"];
			nbkMain = (INotebook)View["nbkMain"];
			#endregion

			#region attach events
			btnAbort.Hit += new EventHandler(onBtnAbortClick);
			btnBuy.Hit += new EventHandler(onBtnBuyClick);
			btnLearn.Hit += new EventHandler(onBtnLearnClick);
			btnNeedPopulate.Hit += new EventHandler(onbtnNeedPopulateClick);
			btnNeedExportXML.Hit += new EventHandler(onbtnNeedExportXMLClick);
			btnNeedExportTXT.Hit += new EventHandler(onbtnNeedExportTXTClick);

			// Each checkbox handler copies its own state into pluginSettings; handlers for the
			// Need group also rebuild the missing-spell list.
			chkFilterAlways.Change_Old += new EventHandler(onChkFilterAlwaysChange);
			chkFilterDestroy.Change_Old += new EventHandler(onChkFilterDestroyChange);
			chkFilterKnown.Change_Old += new EventHandler(onChkFilterKnownChange);
			chkFilterLearn.Change_Old += new EventHandler(onChkFilterLearnChange);
			chkFilterSkill.Change_Old += new EventHandler(onChkFilterSkillChange);

			chkLearnCreature.Change_Old += new EventHandler(onChkLearnCreatureChange);
			chkLearnItem.Change_Old += new EventHandler(onChkLearnItemChange);
			chkLearnLife.Change_Old += new EventHandler(onChkLearnLifeChange);
			chkLearnWar.Change_Old += new EventHandler(onChkLearnWarChange);

			chkLearnLvl1.Change_Old += new EventHandler(onchkLearnLvl1Change);
			chkLearnLvl2.Change_Old += new EventHandler(onchkLearnLvl2Change);
			chkLearnLvl3.Change_Old += new EventHandler(onchkLearnLvl3Change);
			chkLearnLvl4.Change_Old += new EventHandler(onchkLearnLvl4Change);
			chkLearnLvl5.Change_Old += new EventHandler(onchkLearnLvl5Change);
			chkLearnLvl6.Change_Old += new EventHandler(onchkLearnLvl6Change);
			chkLearnLvl7.Change_Old += new EventHandler(onchkLearnLvl7Change);
			chkLearnRing.Change_Old += new EventHandler(onchkLearnRingChange);
			chkLearnSpecial.Change_Old += new EventHandler(onchkLearnSpecialChange);

			chkBuyCreature.Change_Old += new EventHandler(onChkBuyCreatureChange);
			chkBuyItem.Change_Old += new EventHandler(onChkBuyItemChange);
			chkBuyLife.Change_Old += new EventHandler(onChkBuyLifeChange);
			chkBuyWar.Change_Old += new EventHandler(onChkBuyWarChange);

			chkBuyLvl1.Change_Old += new EventHandler(onchkBuyLvl1Change);
			chkBuyLvl2.Change_Old += new EventHandler(onchkBuyLvl2Change);
			chkBuyLvl3.Change_Old += new EventHandler(onchkBuyLvl3Change);
			chkBuyLvl4.Change_Old += new EventHandler(onchkBuyLvl4Change);
			chkBuyLvl5.Change_Old += new EventHandler(onchkBuyLvl5Change);
			chkBuyLvl6.Change_Old += new EventHandler(onchkBuyLvl6Change);
			chkBuyNoDebuffs.Change_Old += new EventHandler(onchkBuyNoDebuffsChange);
			chkBuyNoOtherBuffs.Change_Old += new EventHandler(onchkBuyNoOtherBuffsChange);
			chkBuyLearnableOnly.Change_Old += new EventHandler(chkBuyLearnableOnly_Change);
			chkBuyAndLearn.Change_Old += new EventHandler(chkBuyAndLearn_Change);
			chkUseTradeNotes.Change_Old += new EventHandler(chkUseTradeNotes_Change);

			chkNeedCreature.Change_Old += new EventHandler(onchkNeedCreatureChange);
			chkNeedItem.Change_Old += new EventHandler(onchkNeedItemChange);
			chkNeedLife.Change_Old += new EventHandler(onchkNeedLifeChange);
			chkNeedWar.Change_Old += new EventHandler(onchkNeedWarChange);
			chkNeedVoid.Change_Old += new EventHandler(onchkNeedVoidChange);
			chkNeed7.Change_Old += new EventHandler(onchkNeed7Change);
			chkNeed8.Change_Old += new EventHandler(onchkNeed8Change);
			chkFilterCrap.Change_Old += new EventHandler(onchkFilterCrapChange);
			chkNeedFriendlyNames.Change_Old += new EventHandler(onchkNeedFriendlyNamesChange);
			#endregion
		}

		private void ViewDestroy()
		{
			#region discard references
			txtStatusLabel = null;
			txtStatus = null;
			btnAbort = null;
			txtLearnHeader1 = null;
			chkLearnCreature = null;
			chkLearnItem = null;
			chkLearnLife = null;
			chkLearnWar = null;
			txtLearnHeader2 = null;
			chkLearnLvl1 = null;
			chkLearnLvl2 = null;
			chkLearnLvl3 = null;
			chkLearnLvl4 = null;
			chkLearnLvl5 = null;
			chkLearnLvl6 = null;
			chkLearnLvl7 = null;
			chkLearnRing = null;
			chkLearnSpecial = null;
			btnLearn = null;
			txtBuyHeader1 = null;
			chkBuyCreature = null;
			chkBuyItem = null;
			chkBuyLife = null;
			chkBuyWar = null;
			txtBuyHeader2 = null;
			chkBuyLvl1 = null;
			chkBuyLvl2 = null;
			chkBuyLvl3 = null;
			chkBuyLvl4 = null;
			chkBuyLvl5 = null;
			chkBuyLvl6 = null;
			btnBuy = null;
			chkBuyNoDebuffs = null;
			chkBuyNoOtherBuffs = null;
			chkBuyLearnableOnly = null;
			chkBuyAndLearn = null;
			chkUseTradeNotes = null;
			chkNeedFriendlyNames = null;
			lstNeed = null;
			chkNeed7 = null;
			chkNeed8 = null;
			chkFilterCrap = null;
			chkNeedCreature = null;
			chkNeedItem = null;
			chkNeedLife = null;
			chkNeedWar = null;
			chkNeedVoid = null;
			btnNeedExportXML = null;
			btnNeedPopulate = null;
			btnNeedExportTXT = null;
			chkFilterSkill = null;
			chkFilterKnown = null;
			chkFilterLearn = null;
			chkFilterDestroy = null;
			chkFilterAlways = null;
			AboutText1 = null;
			AboutText2 = null;
			UseAtOwnRisk = null;
			nbkMain = null;
			#endregion

			// Control references are nulled first, then the view itself is disposed.
			View.Dispose();
		}
		#endregion

		#region btn
		/// <summary>
		/// Stops any run: abort is raised for code still checking it, and setIdle stops the buy
		/// timer, clears both queues and resets the flags.
		/// </summary>
		private void onBtnAbortClick(object sender, EventArgs args)
		{
			try
			{
				abort = true;
				if (active)
				{
					txtStatus.Text = STATUS_ABORTING;
				}
				setIdle();
			}
			catch (Exception ex) { ErrorLogging.LogError(errorLogFile, ex); }
		}

		/// <summary>
		/// Buying only starts with a vendor window open, which is detected by a non-zero VendorId.
		/// </summary>
		private void onBtnBuyClick(object sender, EventArgs args)
		{
			try
			{
				if (base.Host.Actions.VendorId > 0)
				{
					buyFromOpenVendor();
				}
				else
				{
					writeToChat("You must open a vendor to use this feature.");
				}
			}
			catch (Exception ex) { ErrorLogging.LogError(errorLogFile, ex); }
			// Runs outside the try, so the current checkbox choices are saved even when buying
			// throws.
			pluginSettings.save(settingsFile, errorLogFile);
		}

		private void onBtnLearnClick(object sender, EventArgs args)
		{
			try
			{
				// false means status and chat messages are shown and any queued purchases take
				// priority in learnNext.
				learnFromPacks(false);
			}
			catch (Exception ex) { ErrorLogging.LogError(errorLogFile, ex); }
			pluginSettings.save(settingsFile, errorLogFile);
		}

		private void onbtnNeedPopulateClick(object sender, EventArgs args)
		{
			try
			{
				populateMissingSpells();
				fillLstNeed();
			}
			catch (Exception ex) { ErrorLogging.LogError(errorLogFile, ex); }
		}

		/// <summary>
		/// With nothing populated yet, the list is built before exporting, so the first export also
		/// fills the Need list.
		/// </summary>
		private void onbtnNeedExportXMLClick(object sender, EventArgs args)
		{
			if (missingSpellInfo == null || missingSpellInfo.Count < 1)
			{
				populateMissingSpells();
				fillLstNeed();
			}
			saveSpellListXML();
		}

		private void onbtnNeedExportTXTClick(object sender, EventArgs args)
		{
			if (missingSpellInfo == null || missingSpellInfo.Count < 1)
			{
				populateMissingSpells();
				fillLstNeed();
			}
			saveSpellListTXT();
		}
		#endregion

		#region chk
		#region unconditional chk.Change handlers
		/// <summary>
		/// These handlers only copy the checkbox into pluginSettings; the settings are written to
		/// disk on Buy, Learn and logoff.
		/// </summary>
		private void onChkFilterAlwaysChange(object sender, EventArgs args)
		{
			pluginSettings.filterAlways = chkFilterAlways.Checked;
		}

		private void onChkFilterDestroyChange(object sender, EventArgs args)
		{
			pluginSettings.filterDestroy = chkFilterDestroy.Checked;
		}

		private void onChkFilterKnownChange(object sender, EventArgs args)
		{
			pluginSettings.filterKnown = chkFilterKnown.Checked;
		}

		private void onChkFilterLearnChange(object sender, EventArgs args)
		{
			pluginSettings.filterLearn = chkFilterLearn.Checked;
		}

		private void onChkFilterSkillChange(object sender, EventArgs args)
		{
			pluginSettings.filterSkill = chkFilterSkill.Checked;
		}

		private void onChkLearnCreatureChange(object sender, EventArgs args)
		{
			pluginSettings.learnCreature = chkLearnCreature.Checked;
		}

		private void onChkLearnItemChange(object sender, EventArgs args)
		{
			pluginSettings.learnItem = chkLearnItem.Checked;
		}

		private void onChkLearnLifeChange(object sender, EventArgs args)
		{
			pluginSettings.learnLife = chkLearnLife.Checked;
		}

		private void onChkLearnWarChange(object sender, EventArgs args)
		{
			pluginSettings.learnWar = chkLearnWar.Checked;
		}

		private void onchkLearnLvl1Change(object sender, EventArgs args)
		{
			pluginSettings.learnLvl1 = chkLearnLvl1.Checked;
		}

		private void onchkLearnLvl2Change(object sender, EventArgs args)
		{
			pluginSettings.learnLvl2 = chkLearnLvl2.Checked;
		}

		private void onchkLearnLvl3Change(object sender, EventArgs args)
		{
			pluginSettings.learnLvl3 = chkLearnLvl3.Checked;
		}

		private void onchkLearnLvl4Change(object sender, EventArgs args)
		{
			pluginSettings.learnLvl4 = chkLearnLvl4.Checked;
		}

		private void onchkLearnLvl5Change(object sender, EventArgs args)
		{
			pluginSettings.learnLvl5 = chkLearnLvl5.Checked;
		}

		private void onchkLearnLvl6Change(object sender, EventArgs args)
		{
			pluginSettings.learnLvl6 = chkLearnLvl6.Checked;
		}

		private void onchkLearnLvl7Change(object sender, EventArgs args)
		{
			pluginSettings.learnLvl7 = chkLearnLvl7.Checked;
		}

		private void onchkLearnRingChange(object sender, EventArgs args)
		{
			pluginSettings.learnRing = chkLearnRing.Checked;
		}

		private void onchkLearnSpecialChange(object sender, EventArgs args)
		{
			pluginSettings.learnSpecial = chkLearnSpecial.Checked;
		}

		private void onChkBuyCreatureChange(object sender, EventArgs args)
		{
			pluginSettings.buyCreature = chkBuyCreature.Checked;
		}

		private void onChkBuyItemChange(object sender, EventArgs args)
		{
			pluginSettings.buyItem = chkBuyItem.Checked;
		}

		private void onChkBuyLifeChange(object sender, EventArgs args)
		{
			pluginSettings.buyLife = chkBuyLife.Checked;
		}

		private void onChkBuyWarChange(object sender, EventArgs args)
		{
			pluginSettings.buyWar = chkBuyWar.Checked;
		}

		private void onchkBuyLvl1Change(object sender, EventArgs args)
		{
			pluginSettings.buyLvl1 = chkBuyLvl1.Checked;
		}

		private void onchkBuyLvl2Change(object sender, EventArgs args)
		{
			pluginSettings.buyLvl2 = chkBuyLvl2.Checked;
		}

		private void onchkBuyLvl3Change(object sender, EventArgs args)
		{
			pluginSettings.buyLvl3 = chkBuyLvl3.Checked;
		}

		private void onchkBuyLvl4Change(object sender, EventArgs args)
		{
			pluginSettings.buyLvl4 = chkBuyLvl4.Checked;
		}

		private void onchkBuyLvl5Change(object sender, EventArgs args)
		{
			pluginSettings.buyLvl5 = chkBuyLvl5.Checked;
		}

		private void onchkBuyLvl6Change(object sender, EventArgs args)
		{
			pluginSettings.buyLvl6 = chkBuyLvl6.Checked;
		}

		private void onchkBuyNoDebuffsChange(object sender, EventArgs args)
		{
			pluginSettings.buyNoDebuffs = chkBuyNoDebuffs.Checked;
		}

		private void onchkBuyNoOtherBuffsChange(object sender, EventArgs args)
		{
			pluginSettings.buyNoOtherBuffs = chkBuyNoOtherBuffs.Checked;
		}

		private void chkBuyLearnableOnly_Change(object sender, EventArgs e)
		{
			pluginSettings.chkBuyLearnableOnly = chkBuyLearnableOnly.Checked;
		}

		private void chkBuyAndLearn_Change(object sender, EventArgs e)
		{
			pluginSettings.chkBuyAndLearn = chkBuyAndLearn.Checked;
		}

		private void chkUseTradeNotes_Change(object sender, EventArgs e)
		{
			pluginSettings.chkUseTradeNotes = chkUseTradeNotes.Checked;
		}
		#endregion

		#region chk.Change handlers with side effects
		/// <summary>
		/// Any change to the Need filters recomputes missingSpellInfo and redraws lstNeed
		/// immediately.
		/// </summary>
		private void onchkNeedCreatureChange(object sender, EventArgs args)
		{
			pluginSettings.needCreature = chkNeedCreature.Checked;
			populateMissingSpells();
			fillLstNeed();
		}

		private void onchkNeedItemChange(object sender, EventArgs args)
		{
			pluginSettings.needItem = chkNeedItem.Checked;
			populateMissingSpells();
			fillLstNeed();
		}

		private void onchkNeedLifeChange(object sender, EventArgs args)
		{
			pluginSettings.needLife = chkNeedLife.Checked;
			populateMissingSpells();
			fillLstNeed();
		}

		private void onchkNeedWarChange(object sender, EventArgs args)
		{
			pluginSettings.needWar = chkNeedWar.Checked;
			populateMissingSpells();
			fillLstNeed();
		}

		private void onchkNeedVoidChange(object sender, EventArgs args)
		{
			pluginSettings.needVoid = chkNeedVoid.Checked;
			populateMissingSpells();
			fillLstNeed();
		}

		private void onchkNeed7Change(object sender, EventArgs args)
		{
			pluginSettings.need7 = chkNeed7.Checked;
			populateMissingSpells();
			fillLstNeed();
		}

		private void onchkNeed8Change(object sender, EventArgs args)
		{
			pluginSettings.need8 = chkNeed8.Checked;
			populateMissingSpells();
			fillLstNeed();
		}

		private void onchkFilterCrapChange(object sender, EventArgs e)
		{
			pluginSettings.filterCrap = chkFilterCrap.Checked;
			populateMissingSpells();
			fillLstNeed();
		}

		private void onchkNeedFriendlyNamesChange(object sender, EventArgs args)
		{
			pluginSettings.needFriendlyNames = chkNeedFriendlyNames.Checked;
			populateMissingSpells();
			fillLstNeed();
		}
		#endregion

		/// <summary>
		/// Pushes loaded settings onto every checkbox; a missing control or null settings is only
		/// logged, which can leave later boxes unset.
		/// </summary>
		private void initChks()
		{
			try
			{
				chkFilterAlways.Checked = pluginSettings.filterAlways;
				chkFilterDestroy.Checked = pluginSettings.filterDestroy;
				chkFilterKnown.Checked = pluginSettings.filterKnown;
				chkFilterLearn.Checked = pluginSettings.filterLearn;
				chkFilterSkill.Checked = pluginSettings.filterSkill;
				chkLearnCreature.Checked = pluginSettings.learnCreature;
				chkLearnItem.Checked = pluginSettings.learnItem;
				chkLearnLife.Checked = pluginSettings.learnLife;
				chkLearnWar.Checked = pluginSettings.learnWar;
				chkLearnLvl1.Checked = pluginSettings.learnLvl1;
				chkLearnLvl2.Checked = pluginSettings.learnLvl2;
				chkLearnLvl3.Checked = pluginSettings.learnLvl3;
				chkLearnLvl4.Checked = pluginSettings.learnLvl4;
				chkLearnLvl5.Checked = pluginSettings.learnLvl5;
				chkLearnLvl6.Checked = pluginSettings.learnLvl6;
				chkLearnLvl7.Checked = pluginSettings.learnLvl7;
				chkLearnRing.Checked = pluginSettings.learnRing;
				chkLearnSpecial.Checked = pluginSettings.learnSpecial;
				chkBuyCreature.Checked = pluginSettings.buyCreature;
				chkBuyItem.Checked = pluginSettings.buyItem;
				chkBuyLife.Checked = pluginSettings.buyLife;
				chkBuyWar.Checked = pluginSettings.buyWar;
				chkBuyLvl1.Checked = pluginSettings.buyLvl1;
				chkBuyLvl2.Checked = pluginSettings.buyLvl2;
				chkBuyLvl3.Checked = pluginSettings.buyLvl3;
				chkBuyLvl4.Checked = pluginSettings.buyLvl4;
				chkBuyLvl5.Checked = pluginSettings.buyLvl5;
				chkBuyLvl6.Checked = pluginSettings.buyLvl6;
				chkBuyNoDebuffs.Checked = pluginSettings.buyNoDebuffs;
				chkBuyNoOtherBuffs.Checked = pluginSettings.buyNoOtherBuffs;
				chkBuyLearnableOnly.Checked = pluginSettings.chkBuyLearnableOnly;
				chkBuyAndLearn.Checked = pluginSettings.chkBuyAndLearn;
				chkUseTradeNotes.Checked = pluginSettings.chkUseTradeNotes;
				chkNeedCreature.Checked = pluginSettings.needCreature;
				chkNeedItem.Checked = pluginSettings.needItem;
				chkNeedLife.Checked = pluginSettings.needLife;
				chkNeedWar.Checked = pluginSettings.needWar;
				chkNeedVoid.Checked = pluginSettings.needVoid;
				chkNeed7.Checked = pluginSettings.need7;
				chkNeed8.Checked = pluginSettings.need8;
				chkFilterCrap.Checked = pluginSettings.filterCrap;
				chkNeedFriendlyNames.Checked = pluginSettings.needFriendlyNames;
			}
			catch (Exception ex) { ErrorLogging.LogError(errorLogFile, ex); }
		}
		#endregion

		#endregion

		#endregion

		#region separate buy from learn stuff
		/// <summary>
		/// Redraws the Need list from missingSpellInfo, showing the friendly name when enabled and
		/// set, with the spell icon in column 0 and the name in column 1.
		/// </summary>
		private void fillLstNeed()
		{
			lstNeed.Clear();
			// With an empty or unbuilt map it populates the map and returns, so the list stays
			// empty until the next call.
			if (missingSpellInfo == null || missingSpellInfo.Count < 1)
			{
				populateMissingSpells();
				return;
			}
			string spellName;
			foreach (KeyValuePair<String, SpellInfo> kvp in missingSpellInfo)
			{
				spellName = (pluginSettings.needFriendlyNames && !String.Empty.Equals(kvp.Value.FriendlyName)) ? kvp.Value.FriendlyName : kvp.Value.Name;
				IListRow row = lstNeed.AddRow();
				row[0][1] = kvp.Value.IconId;
				row[1][0] = spellName;
			}
		}

		/// <summary>
		/// Starts a learn run: flags are reset, the packs are scanned for unknown scrolls of the
		/// chosen schools and levels, and the first scroll is used.
		/// </summary>
		private void learnFromPacks(bool silent)
		{
			try
			{
				WorldObjectCollection inventory = base.Core.WorldFilter.GetInventory();
				// abort is cleared before scanning so that an earlier abort cannot stop the new
				// run in scanInventoryDone.
				abort = false;
				active = true;
				scrollsToLearn = new List<int>();
				if (!silent)
				{
					txtStatus.Text = STATUS_SCANNING;
				}
				scanInventory(inventory, scrollsToLearn, base.Core.CharacterFilter.Name, silent);
				// silent doubles as skipBuying, so a run started from the buy flow uses scrolls at
				// once instead of going back to buyNext.
				learnNext(silent);
			}
			catch (Exception ex) { ErrorLogging.LogError(errorLogFile, ex); }
		}

		private void learnNext()
		{
			learnNext(false);
		}

		/// <summary>
		/// Performs one step of a run; the checks run in priority order: abort, pending purchases,
		/// next scroll, then finish.
		/// </summary>
		private void learnNext(bool skipBuying)
		{
			// Before the first setIdle the queue does not exist yet, so events arriving that early
			// do nothing.
			if (scrollsToLearn == null)
			{
				return;
			}
			if (active && abort)
			{
				active = false;
				// active is dropped but abort stays set, so the next "You learn the" or "The
				// scroll is destroyed" reply calls setIdle and clears it.
				txtStatus.Text = STATUS_ABORTING;
				writeToChat(OUT_F_ALL_ABORTED);
				return;
			}
			// Purchases come before learning unless skipped, so with chkBuyAndLearn the
			// chat-driven learnNext() returns to buying once a scroll reply arrives.
			if (active && !skipBuying && scrollsToBuy.Count > 0)
			{
				buyNext();
				return;
			}
			if (active && scrollsToLearn.Count > 0)
			{
				txtStatus.Text = STATUS_LEARNING;
				int scrollId = scrollsToLearn[0];
				// The id is removed before use, so a scroll that fails to learn is not retried;
				// its failure reply simply moves on to the next one.
				scrollsToLearn.RemoveAt(0);
				// Uses the scroll; the game's reply, either a spellbook change or a chat message,
				// triggers the next learnNext.
				base.Host.Actions.UseItem(scrollId, 0);
				return;
			}
			if (active)
			{
				txtStatus.Text = STATUS_IDLE;
				writeToChat(OUT_F_FINISHED_LEARNING);
				setIdle();
				return;
			}
			// Reached when not active; it only resets state.
			setIdle();
		}
		#endregion

		#region buy scrolls
		/// <summary>
		/// Scans the open vendor for scrolls worth buying that the packs do not already hold,
		/// checks pack space, and starts the timer-driven purchase loop, or goes straight to
		/// learning when nothing needs buying.
		/// </summary>
		private void buyFromOpenVendor()
		{
			try
			{
				// A run already in progress blocks a new purchase scan.
				if (!active && base.Host.Actions.VendorId > 0)
				{
					txtStatus.Text = STATUS_BUYING;
					Dictionary<int, VendorItem> vendorInventory = vendorCache.getVendorInventory();
					// Silent scan of the packs used only for its returned spell ids; the scrolls
					// are queued into a throwaway list.
					List<int> scrollSpellsInPacks = scanInventory(base.Core.WorldFilter.GetInventory(), new List<int>(), "", true);
					// Fills scrollsToBuy with vendor item ids whose spells are unknown, not
					// already in the packs and accepted by isSpellToLearn with buy set.
					scanInventory(vendorInventory, scrollsToBuy, scrollSpellsInPacks, "vendor");
					if (scrollsToBuy.Count > 0)
					{
						int freeSlots = mainPackFreeSlots();
						// With chkBuyAndLearn a full pack still proceeds, because buyNext pauses
						// to learn scrolls and free slots.
						if (freeSlots > 0 || pluginSettings.chkBuyAndLearn)
						{
							// Example: 3 free slots and 5 scrolls queued gives this warning, but
							// buying still starts.
							if (freeSlots < scrollsToBuy.Count)
							{
								writeToChat("More unknown spells than available pack slots. Buying all scrolls might not work.");
							}
							startBuying();
						}
						else
						{
							writeToChat("Your main pack is full, please free some slots and try again.");
							setIdle();
						}
					}
					else if (pluginSettings.chkBuyAndLearn)
					{
						// Nothing to buy but buy-and-learn is on, so the scrolls already carried
						// are learned with messages shown.
						learnFromPacks(false);
					}
					else
					{
						setIdle();
					}
				}
			}
			catch (Exception ex) { ErrorLogging.LogError(errorLogFile, ex); }
		}

		/// <summary>
		/// Counts free slots as 102 minus each inventory item that is neither a container nor a
		/// focus, sits directly in the character (main pack) and is not equipped; 10 such items
		/// give 92.
		/// </summary>
		private int mainPackFreeSlots()
		{
			// the main pack takes up 102 slots
			int freeSlots = 102;
			bool inMainPack;
			foreach (WorldObject wo in base.Core.WorldFilter.GetInventory())
			{
				// look for items other than containers and foci that sit unequipped in the main pack
				inMainPack = (wo.ObjectClass != ObjectClass.Container &&
					wo.ObjectClass != ObjectClass.Foci &&
					wo.Container == base.Core.CharacterFilter.Id &&
					wo.Values(LongValueKey.EquippedSlots, 0) == 0);

				if (DEBUG) { writeToChat(wo.Name + " is " + (inMainPack ? "in main" : "not in main")); }

				if (inMainPack) { freeSlots--; }
			}
			if (DEBUG) { writeToChat("Main pack has " + freeSlots.ToString() + " free slots"); }
			return freeSlots;
		}

		/// <summary>
		/// Sums the Value property of every money object named Pyreal in the inventory, giving the
		/// coins on hand; trade notes are not counted.
		/// </summary>
		private int countPyreals()
		{
			int pyreals = 0;
			foreach (WorldObject wo in base.Core.WorldFilter.GetInventory())
			{
				if (itemIsPyreal(wo))
				{
					pyreals += wo.Values(LongValueKey.Value);
				}
			}
			return pyreals;
		}

		private bool itemIsPyreal(WorldObject wo)
		{
			return wo != null && wo.ObjectClass == ObjectClass.Money && "Pyreal".Equals(wo.Name);
		}

		/// <summary>
		/// Begins the purchase loop by making sure the one-second buy timer exists and is running;
		/// an empty queue with buy-and-learn on starts a silent learn run instead.
		/// </summary>
		private void startBuying()
		{
			if (scrollsToBuy.Count > 0)
			{
				active = true;
				// createTimer returns the existing timer when one is registered, and the handler
				// is attached only when it is first created, so repeated calls do not stack
				// handlers.
				System.Windows.Forms.Timer t = createTimer(BUYTIMER, 1000, new EventHandler(buyTimer_Tick));
				if (!t.Enabled)
				{
					t.Start();
				}
			}
			else if (pluginSettings.chkBuyAndLearn)
			{
				learnFromPacks(true);
			}
		}

		/// <summary>
		/// Buys only when the client reports BusyState 0, so a tick during an earlier purchase or
		/// sale is skipped and retried a second later.
		/// </summary>
		private void buyTimer_Tick(object sender, EventArgs e)
		{
			if (base.Host.Actions.BusyState == 0)
			{
				buyNext();
			}
		}

		/// <summary>
		/// Performs one purchase step per timer tick: pauses to learn when space runs low, sells
		/// trade notes when short of coins, otherwise buys the first queued scroll; any dead end
		/// ends shopping or hands over to learning.
		/// </summary>
		private void buyNext()
		{
			bool exit = false;
			try
			{
				txtStatus.Text = STATUS_BUYING;
				// With fewer than 3 free slots the queued scrolls stay pending and a silent learn
				// run frees space; the timer keeps ticking meanwhile.
				if (pluginSettings.chkBuyAndLearn && mainPackFreeSlots() < 3)
				{
					learnFromPacks(true);
				}
				else if (scrollsToBuy.Count > 0 && base.Host.Actions.VendorId != 0 && mainPackFreeSlots() > 0)
				{
					// The first queued id is read but only removed once a purchase is actually
					// sent, so a sale of notes retries the same item on the next tick.
					int vendorSlot = scrollsToBuy[0];
					int pyreals = countPyreals();
					Dictionary<int, VendorItem> vendorInventory = vendorCache.getVendorInventory();
					if (vendorInventory.ContainsKey(vendorSlot))
					{
						if (pluginSettings.chkUseTradeNotes && vendorInventory[vendorSlot].price > pyreals)
						{
							// sell trade notes; stop when nothing could be sold
							exit = sellTradeNotes(vendorInventory[vendorSlot].price - pyreals) == 0;
						}
						else if (vendorInventory[vendorSlot].price <= pyreals)
						{
							// Removing before sending means a purchase the vendor rejects is not
							// retried.
							scrollsToBuy.RemoveAt(0);
							// Clearing the buy list first ensures exactly one of this item is
							// bought per tick.
							base.Host.Actions.VendorClearBuyList();
							base.Host.Actions.VendorAddBuyList(vendorSlot, 1);
							base.Host.Actions.VendorBuyAll();
						}
						else
						{
							writeToChat(String.Format("Not enough pyreals to buy more. Need {0}, but you only have {1}.",
								vendorInventory[vendorSlot].price, pyreals));
							exit = true;
						}
					}
					else
					{
						// The queued item is no longer in the vendor inventory, so shopping ends.
						exit = true;
					}
				}
				else
				{
					// Reached when the queue is empty, the vendor window closed or the pack is
					// full.
					exit = true;
				}
			}
			catch (Exception ex) { ErrorLogging.LogError(errorLogFile, ex); exit = true; }
			// Shopping ends here: with buy-and-learn the bought scrolls are learned silently,
			// otherwise the plugin goes idle.
			if (exit)
			{
				if (pluginSettings.chkBuyAndLearn)
				{
					learnFromPacks(true);
				}
				else
				{
					writeToChat("Done shopping.");
					setIdle();
				}
			}
		}

		/// <summary>
		/// Sells trade notes to the open vendor for pyreals, returning the pyreals gained or, after
		/// splitting a stack, the value of one note; 0 means nothing was sold or split, and buyNext
		/// stops on 0.
		/// </summary>
		private int sellTradeNotes(double pyrealsNeeded)
		{
			base.Host.Actions.VendorClearSellList();
			int freeSlots = mainPackFreeSlots();
			int pyrealsGained = 0;
			int pyrealNoteValue;
			foreach (WorldObject wo in base.Core.WorldFilter.GetInventory())
			{
				// The loop stops after the first note added, and never sells with fewer than 2
				// free slots.
				if (pyrealsGained > 0 || freeSlots < 2)
				{
					break;
				}
				if (wo.ObjectClass.Equals(ObjectClass.TradeNote))
				{
					pyrealNoteValue = wo.Values(LongValueKey.Value, 0);
					// The coins must fit in free slots: with 5 free slots the room is 125000, so a
					// note worth 100000 is sold, while with 3 slots (75000) it is skipped.
					if (freeSlots * PYREAL_STACKSIZE > (pyrealsGained + pyrealNoteValue))
					{
						pyrealsGained = pyrealsGained + pyrealNoteValue;
						base.Host.Actions.VendorAddSellList(wo.Id);
					}
				}
			}
			// Only sells when a note was added; otherwise it tries to split a stack below.
			if (pyrealsGained > 0)
			{
				base.Host.Actions.VendorSellAll();
			}
			else if (freeSlots > 1)
			{
				// if we don't have enough, split a stack of notes to make more
				foreach (WorldObject wo in base.Core.WorldFilter.GetInventory())
				{
					if (wo.ObjectClass.Equals(ObjectClass.TradeNote))
					{
						pyrealNoteValue = wo.Values(LongValueKey.Value, 0);
						if (pyrealsGained < pyrealsNeeded && freeSlots > 1)
						{
							int nCount = wo.Values(LongValueKey.StackCount, 1);
							if (nCount > 1)
							{
								// Value reports the whole stack, so it is divided by the count: a
								// stack of 4 worth 40000 gives 10000 per note.
								pyrealNoteValue = pyrealNoteValue / nCount;
								// Integer division: a note worth 100000 needs 4 stacks of coins,
								// so at least 6 free slots are required (4 < 6 - 1).
								if (pyrealNoteValue / PYREAL_STACKSIZE < freeSlots - 1)
								{
									writeToChat(String.Format("Splitting {0}, so can sell at {1}", wo.Name, pyrealNoteValue));
									base.Host.Actions.SelectItem(wo.Id);
									base.Host.Actions.SelectedStackCount = 1;
									// Moves one note, selected with a stack count of 1, into the
									// main pack as its own stack so the next tick can sell it
									// alone.
									base.Host.Actions.MoveItem(wo.Id, base.Core.CharacterFilter.Id, 101, false);
									// A non-zero return keeps buyNext going; the split note is
									// sold on a later tick.
									return pyrealNoteValue;
								}
							}
						}
					}
				}
			}
			return pyrealsGained;
		}
		#endregion

		#region scan inventory for unknown spells

		#region scan vendor inventory
		/// <summary>
		/// Queues vendor items whose spell is neither known nor in filterBy and that pass the buy
		/// rules; the chat message and the completion report are always shown here.
		/// </summary>
		private void scanInventory(Dictionary<int, VendorItem> inventory,
			List<int> targetList, List<int> filterBy, string inventoryOwner)
		{
			writeToChat("Scanning for unknown scrolls in inventory of " + inventoryOwner);

			try
			{
				SpellInfo si;
				foreach (VendorItem wo in inventory.Values)
				{
					// filterBy holds spells already carried as scrolls, so the vendor copy of
					// those is not bought.
					if (!filterBy.Contains(wo.assocSpell) && !base.Core.CharacterFilter.IsSpellKnown(wo.assocSpell))
					{
						si = getSpellInfo(wo.assocSpell);
						if (isSpellToLearn(si, true))
						{
							if (DEBUG) { writeToChat(string.Format("{0} costs {1}", wo.name, wo.price)); }
							targetList.Add(wo.Id);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLogging.LogError(errorLogFile, ex);
			}
			scanInventoryDone(targetList);
		}
		#endregion

		#region scan player inventory
		/// <summary>
		/// Queues player scrolls of unknown spells that pass the learn rules, one scroll per spell,
		/// and returns the ids of the spells queued.
		/// </summary>
		private List<int> scanInventory(WorldObjectCollection inventory,
			List<int> targetList, String inventoryOwner, bool silent)
		{
			List<int> seenSpells = new List<int>();
			if (!silent)
			{
				writeToChat("Scanning for unknown scrolls in inventory of " + inventoryOwner);
			}

			try
			{
				foreach (WorldObject wo in inventory)
				{
					if (wo.ObjectClass == ObjectClass.Scroll)
					{
						// A scroll without an associated spell reports 0 and is looked up as spell
						// 0.
						int spellId = wo.Values(LongValueKey.AssociatedSpell, 0);
						// seenSpells stops duplicates: with three scrolls of one spell only the
						// first found is queued.
						if (!seenSpells.Contains(spellId) && !base.Core.CharacterFilter.IsSpellKnown(spellId))
						{
							SpellInfo si = getSpellInfo(spellId);
							if (isSpellToLearn(si, false))
							{
								targetList.Add(wo.Id);
								seenSpells.Add(spellId);
							}
						}
					}
				}
				// Inside the try, so a failure while scanning skips the completion report and the
				// abort check.
				scanInventoryDone(targetList, silent);
			}
			catch (Exception ex)
			{
				ErrorLogging.LogError(errorLogFile, ex);
			}
			return seenSpells;
		}
		#endregion

		#region shared scanInventory logic
		private void scanInventoryDone(List<int> targetList)
		{
			scanInventoryDone(targetList, false);
		}

		/// <summary>
		/// An abort raised during scanning returns the plugin to idle before any scroll is used;
		/// otherwise it reports how many scrolls were queued.
		/// </summary>
		private void scanInventoryDone(List<int> targetList, bool silent)
		{
			if (abort)
			{
				setIdle();
				return;
			}
			if (!silent)
			{
				writeToChat("Done scanning, found " + targetList.Count.ToString() + " unknown scrolls.");
			}
		}
		#endregion
		#endregion

		#region state and timer shenanigans
		/// <summary>
		/// Resets the run: stops the buy timer, creates the queues if missing and empties them,
		/// clears both flags and shows Idle. It writes to txtStatus, so the view must be bound
		/// first.
		/// </summary>
		private void setIdle()
		{
			stopTimer(BUYTIMER);
			if (scrollsToBuy == null)
			{
				scrollsToBuy = new List<int>();
			}
			scrollsToBuy.Clear();
			if (scrollsToLearn == null)
			{
				scrollsToLearn = new List<int>();
			}
			scrollsToLearn.Clear();
			active = false;
			abort = false;
			txtStatus.Text = STATUS_IDLE;
		}

		/// <summary>
		/// Rebuilds the missing-spell list from the client spell table, taking every unknown spell
		/// of a chosen school, dropping unwanted ones when filterCrap is set, and keeping only
		/// learnable level 7 or 8 spells as chosen.
		/// </summary>
		private void populateMissingSpells()
		{
			if (missingSpellNames == null)
			{
				missingSpellNames = new Dictionary<int, string>();
			}
			missingSpellNames.Clear();
			if (missingSpellInfo == null)
			{
				missingSpellInfo = new SortedDictionary<string, SpellInfo>();
			}
			missingSpellInfo.Clear();
			SpellTable spellTable = fileService.SpellTable;
			for (int i = 0; i < spellTable.Length; i++)
			{
				// A spell with no school counts as school 5, the school selected by needVoid.
				int schoolId = (spellTable[i].School == null) ? 5 : spellTable[i].School.Id;
				// Spells the character already knows never enter the list.
				if (!base.Core.CharacterFilter.IsSpellKnown(spellTable[i].Id))
				{
					// School ids map to the Need checkboxes: 4 creature, 3 item, 2 life, 1 war, 5
					// void.
					bool createMissingSpell =
						(pluginSettings.needCreature && schoolId == 4) ||
						(pluginSettings.needItem && schoolId == 3) ||
						(pluginSettings.needLife && schoolId == 2) ||
						(pluginSettings.needWar && schoolId == 1) ||
						(pluginSettings.needVoid && schoolId == 5);
					// filter out spells we don't use for good or the stuff we already have
					if (createMissingSpell && pluginSettings.filterCrap)
					{
						if (schoolId == 4)
						{
							string desc = spellTable[i].Description;
							string spellName = spellTable[i].Name;
							// Only creature spells whose description names a caster skill are
							// checked against that skill's training.
							if (CRITTER_SELF_DESC.IsMatch(desc))
							{
								try
								{
									string creatureSkillNeeded = CRITTER_SELF_DESC.Match(desc).Result("${skill}").Trim().ToLower();
									foreach (SkillInfoWrapper sinfo in base.Core.CharacterFilter.Skills)
									{
										// Skill names are compared in three ways: exactly, without
										// spaces, and with "monster" read as "creature". The first
										// match decides and ends the loop; with no match the spell
										// stays in.
										if (sinfo.Name.ToLower().Equals(creatureSkillNeeded) ||
											sinfo.Name.ToLower().Replace(" ", "").Equals(creatureSkillNeeded.Replace(" ", "")) ||
											sinfo.Name.ToLower().Replace("monster", "creature").Equals(creatureSkillNeeded))
										{
											// Kept only when the matching skill is trained or
											// specialized.
											createMissingSpell = (sinfo.Training.Equals(TrainingType.Specialized) || sinfo.Training.Equals(TrainingType.Trained));
											break;
										}
									}
								}
								catch (Exception)
								{
									// Any failure while matching keeps the spell rather than
									// dropping it.
									createMissingSpell = true;
								}
							}

							// Among spells named Ignorance or Ineptitude, those naming one of the
							// listed skills are dropped.
							if (spellName.Contains("Ignorance") || spellName.Contains("Ineptitude"))
							{
								createMissingSpell = createMissingSpell && !spellName.Contains("Alchemy") && !spellName.Contains("Cooking")
									&& !spellName.Contains("Fletching") && !spellName.Contains("Jumping") && !spellName.Contains("Leadership")
									&& !spellName.Contains("Lockpick") && !spellName.Contains("Tinkering");
							}
							createMissingSpell = createMissingSpell
								&& !spellName.Contains("Faithlessness")
								&& !spellName.Contains("Unfamiliarity");
						}
						else if (schoolId == 3)
						{
							// This assignment replaces the school check, so item spells that raise
							// a lock's resistance are dropped and every other one is kept.
							createMissingSpell = !(spellTable[i].Description.StartsWith("Increases a lock's resistance "));
						}
					}
					if (createMissingSpell)
					{
						SpellInfo si = getSpellInfo(spellTable[i].Id);
						// isLearnable comes only from entries in spellinfo.xml or from what
						// setAdvancedValues sets, so spells without it never appear.
						if (si != null && si.isLearnable)
						{
							// Only levels 7 and 8 are listed; with need7 and need8 both unset the
							// list stays empty.
							if ((si.Level == 7 && pluginSettings.need7) || (si.Level == 8 && pluginSettings.need8))
							{
								// The friendly name, when present, is the key, so two spells can
								// clash only when they share a display name.
								string spellName = (string.Empty.Equals(si.FriendlyName)) ? si.Name : si.FriendlyName;
								// On a clash the first spell stays in the list and both entries
								// are written to a debug file named after the character and the
								// seconds since the Unix epoch.
								if (missingSpellInfo.ContainsKey(spellName))
								{
									string debugFilename = string.Format("debugdata-{0}-{1}.xml", base.Core.CharacterFilter.Name, (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds);
									writeToChat(string.Format("You seem to need more than one spell with the same name. A debug log has been written to {0}, please contact the plugin author.", debugFilename));
									List<SpellInfo> errorInfo = new List<SpellInfo>();
									errorInfo.Add(missingSpellInfo[spellName]);
									errorInfo.Add(si);
									saveSpellListXML(errorInfo, debugFilename);
								}
								else
								{
									missingSpellNames.Add(si.Id, spellName);
									missingSpellInfo.Add(spellName, si);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Stops and disposes every registered timer, then empties the registry.
		/// </summary>
		private void disposeAllTimer()
		{
			System.Windows.Forms.Timer t;
            // Keys are copied first because stopTimer calls getTimer, which may remove null
            // entries from the dictionary during the loop.
            List<string> keys = new List<string>(timer.Keys);
            foreach (String s in keys)
			{
				t = stopTimer(s);
				if (t != null)
				{
					t.Dispose();
				}
			}
			timer.Clear();
		}

        /// <summary>
        /// Returns the named timer or null; a name registered with a null timer is removed so
        /// createTimer can replace it.
        /// </summary>
        private System.Windows.Forms.Timer getTimer(String name)
		{
			System.Windows.Forms.Timer t = null;
			if (timer.ContainsKey(name))
			{
				t = timer[name];
				if (t == null)
				{
					timer.Remove(name);
				}
			}
			return t;
		}

		/// <summary>
		/// Creates and registers a timer only when none exists under the name; an existing timer
		/// keeps its original interval and handler, and the caller starts it.
		/// </summary>
		private System.Windows.Forms.Timer createTimer(String name, int interval, EventHandler handler)
		{
			System.Windows.Forms.Timer t = getTimer(name);
			if (t == null)
			{
				t = new System.Windows.Forms.Timer();
				t.Interval = interval;
				t.Tick += handler;
				timer.Add(name, t);
			}
			return t;
		}

		/// <summary>
		/// Stops the named timer if it is running and returns it, or returns null when none is
		/// registered.
		/// </summary>
		private System.Windows.Forms.Timer stopTimer(String name)
		{
			System.Windows.Forms.Timer t = getTimer(name);
			if (t != null && t.Enabled)
			{
				t.Stop();
			}
			return t;
		}
		#endregion

		/// <summary>
		/// Decides whether a spell should be queued, for buying when buy is true or for learning
		/// otherwise. School, skill difficulty, the buy filters and the level checkboxes all must
		/// agree.
		/// </summary>
		private bool isSpellToLearn(SpellInfo s, bool buy)
		{
			bool schoolMatch = false;
			int characterSkillLevel = 0;
			// Only schools 1 to 4 are mapped; any other school leaves schoolMatch false, so such
			// spells are never bought or learned here.
			if (s.SchoolId == 4)
			{
				schoolMatch = buy ? pluginSettings.buyCreature : pluginSettings.learnCreature;
				characterSkillLevel = base.Core.CharacterFilter.Skills[CharFilterSkillType.CreatureEnchantment].Buffed;
			}
			else if (s.SchoolId == 3)
			{
				schoolMatch = buy ? pluginSettings.buyItem : pluginSettings.learnItem;
				characterSkillLevel = base.Core.CharacterFilter.Skills[CharFilterSkillType.ItemEnchantment].Buffed;
			}
			else if (s.SchoolId == 2)
			{
				schoolMatch = buy ? pluginSettings.buyLife : pluginSettings.learnLife;
				characterSkillLevel = base.Core.CharacterFilter.Skills[CharFilterSkillType.LifeMagic].Buffed;
			}
			else if (s.SchoolId == 1)
			{
				schoolMatch = buy ? pluginSettings.buyWar : pluginSettings.learnWar;
				characterSkillLevel = base.Core.CharacterFilter.Skills[CharFilterSkillType.WarMagic].Buffed;
			}
			if (!schoolMatch)
			{
				// wrong school: abort
				return false;
			}
			// Example: buffed skill 250 and difficulty 280 gives 275 < 280, so the spell is too
			// hard. Ring, quest and level 7 or higher spells skip this test.
			if (!s.isRing && !s.isQuestSpell && s.Level < 7 && characterSkillLevel + 25 < s.Difficulty)
			{
				// low level && the magic difficulty is 25 points higher than skill level: skip
				if (!buy || pluginSettings.chkBuyLearnableOnly)
				{
					return false;
				}
			}
			// Buying skips rings, quest spells and level 7 because only the buy level boxes 1 to 6
			// are checked.
			if (buy)
			{
				if (pluginSettings.buyNoDebuffs && s.isDebuff)
				{
					return false;
				}
				// Creature and life spells marked isOther that are neither debuffs nor offensive
				// are skipped when buyNoOtherBuffs is set.
				if (pluginSettings.buyNoOtherBuffs && s.isOther && !s.isDebuff && !s.isOffensive)
				{
					if (s.SchoolId == 4 || s.SchoolId == 2)
					{
						return false;
					}
				}
				return (
					(s.Level == 1 && pluginSettings.buyLvl1) ||
					(s.Level == 2 && pluginSettings.buyLvl2) ||
					(s.Level == 3 && pluginSettings.buyLvl3) ||
					(s.Level == 4 && pluginSettings.buyLvl4) ||
					(s.Level == 5 && pluginSettings.buyLvl5) ||
					(s.Level == 6 && pluginSettings.buyLvl6));
			}
			// For learning, ring and quest spells follow their own checkboxes before the level
			// boxes apply.
			if (s.isRing)
			{
				return pluginSettings.learnRing;
			}
			if (s.isQuestSpell)
			{
				return pluginSettings.learnSpecial;
			}
			return (
				(s.Level == 1 && pluginSettings.learnLvl1) ||
				(s.Level == 2 && pluginSettings.learnLvl2) ||
				(s.Level == 3 && pluginSettings.learnLvl3) ||
				(s.Level == 4 && pluginSettings.learnLvl4) ||
				(s.Level == 5 && pluginSettings.learnLvl5) ||
				(s.Level == 6 && pluginSettings.learnLvl6) ||
				(s.Level == 7 && pluginSettings.learnLvl7));
		}
	}
}
