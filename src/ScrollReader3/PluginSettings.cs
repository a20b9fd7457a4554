/*
 * Holds the plugin's filter, learn, buy and need options as public boolean fields and persists
 * them to an XML file through XmlSerializer. load returns the saved settings, or a fresh default
 * instance when the file is absent or cannot be read, and save writes the current values back.
 * Neither method throws: any exception is passed to ErrorLogging.LogError together with the given
 * log file.
 */
namespace ScrollReader3
{
    using System;
    using System.IO;
    using System.Xml.Serialization;
    
    public class PluginSettings
    {
        /// <summary>
        /// Every option is a public field because XmlSerializer writes and reads public fields by
        /// name. Renaming one means older files lose that value, which then falls back to the
        /// constructor default.
        /// </summary>
        public bool filterSkill;
        public bool filterKnown;
        public bool filterLearn;
        public bool filterDestroy;
        public bool filterAlways;
        public bool learnCreature;
        public bool learnItem;
        public bool learnLife;
        public bool learnWar;
        public bool learnLvl1;
        public bool learnLvl2;
        public bool learnLvl3;
        public bool learnLvl4;
        public bool learnLvl5;
        public bool learnLvl6;
        public bool learnLvl7;
        public bool learnRing;
        public bool learnSpecial;
        public bool buyCreature;
        public bool buyItem;
        public bool buyLife;
        public bool buyWar;
        public bool buyLvl1;
        public bool buyLvl2;
        public bool buyLvl3;
        public bool buyLvl4;
        public bool buyLvl5;
        public bool buyLvl6;
        public bool buyNoDebuffs;
        public bool buyNoOtherBuffs;
        public bool chkBuyLearnableOnly;
        public bool chkBuyAndLearn;
        public bool chkUseTradeNotes;
        public bool needCreature;
        public bool needItem;
        public bool needLife;
        public bool needWar;
        public bool needVoid;
        public bool needFriendlyNames;
        public bool need7;
        public bool need8;
        public bool filterCrap;
        
        /// <summary>
        /// XmlSerializer calls this constructor before filling in the fields it finds, so these
        /// defaults also apply to any field missing from a saved file. The options that default to
        /// false are filterAlways, learnRing, learnSpecial, buyNoDebuffs and buyNoOtherBuffs; the
        /// last two are not assigned here and keep the field default.
        /// </summary>
        public PluginSettings()
        {
            this.filterAlways = false;
            this.filterDestroy = this.filterKnown = this.filterLearn = this.filterSkill = true;
            this.learnCreature = this.learnItem = this.learnLife = this.learnWar = true;
            this.learnLvl1 = this.learnLvl2 = this.learnLvl3 = this.learnLvl4 = this.learnLvl5 = this.learnLvl6 = this.learnLvl7 = true;
            this.learnRing = this.learnSpecial = false;
            this.buyCreature = this.buyItem = this.buyLife = this.buyWar = true;
            this.buyLvl1 = this.buyLvl2 = this.buyLvl3 = this.buyLvl4 = this.buyLvl5 = this.buyLvl6 = this.buyLvl6 = this.chkBuyLearnableOnly = this.chkBuyAndLearn = this.chkUseTradeNotes = true;
            this.needCreature = this.needItem = this.needLife = this.needWar = this.needVoid = this.needFriendlyNames = this.need7 = this.need8 = this.filterCrap = true;
        }
    
        /// <summary>
        /// Returns deserialized settings only when the file exists and parses. A missing file, a
        /// read error or malformed XML each yield new PluginSettings(), and the exception is logged
        /// in the two error cases.
        /// </summary>
        public static PluginSettings load(string file, string errorLogFile)
        {
            try
            {
                if (File.Exists(file))
                {
                    using (FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
                    {
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(PluginSettings));
                        PluginSettings result = (PluginSettings) xmlSerializer.Deserialize(fileStream);
                        fileStream.Close();
                        return result;
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogging.LogError(errorLogFile, e);
            }
            return new PluginSettings();
        }
    
        public void save(string file, string errorLogFile)
        {
            try
            {
                // StreamWriter creates the file or replaces its contents rather than appending,
                // and any failure here is only logged.
                using (StreamWriter writer = new StreamWriter(file))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(PluginSettings));
                    writer.AutoFlush = true;
                    serializer.Serialize(writer, this);
                    writer.Close();
                }
            }
            catch (Exception e)
            {
                ErrorLogging.LogError(errorLogFile, e);
            }
        }
    }
}
