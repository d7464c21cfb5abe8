/*
 * Stores one location's saved progress: upgrade and unlock lists, menu contents per slot, serve
 * counts per group, and level and challenge-level records. Lookups use small get-or-create and
 * upsert methods that key menus by slot, serves by group and levels by number, and they take the
 * first match when keys repeat. ReadXml and WriteXml turn the whole record into an element with a
 * number attribute and seven child lists in a fixed order. ReadXml reads nested values by position
 * rather than by name, so the two methods must always be changed together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace PlayerProfileNS
{
    public class Location : IXmlSerializable
    {
        /// <summary>
        /// Key of this location, written as the number attribute and matched by TMPlayerData's
        /// location indexer.
        /// </summary>
        public int number;
        public List<String> Upgrades = new List<string>();
        public List<Menu> Menus = new List<Menu>();
        public List<Serve> Serves = new List<Serve>();
        public List<Level> Levels = new List<Level>();
        public List<ChallengeLevel> ChallengeLevels = new List<ChallengeLevel>();
        public List<String> UnlockedProducts = new List<String>();
        public List<String> UnlockedSlots = new List<String>();

        /// <summary>
        /// Get-or-create lookup: returns the first Level whose number equals index, or else appends
        /// a new zeroed Level with that number. Even reading an unknown index therefore grows
        /// Levels, and the new entry is saved later. For example, this[3] on an empty list adds one
        /// Level {number = 3, score = 0, stars = 0} and returns it.
        /// </summary>
        public Level this[int index]
        {
            get
            {
                Level l = Levels.Where(r => r.number == index).FirstOrDefault();
                if (l == null)
                {
                    l = new Level { number = index };
                    Levels.Add(l);

                }
                return l;
            }
        }

        /// <summary>
        /// Returns the content of the first menu stored for slot, or null when no menu has that
        /// slot; unlike the level indexer, it never adds an entry.
        /// </summary>
        public string GetMenuContent(string slot)
        {
            Menu m = Menus.Where(r => r.slot == slot).FirstOrDefault();

            if (m == null)
                return null;

            return m.content;
        }

        /// <summary>
        /// Upsert: overwrites the first menu with this slot or appends a new one, so a call never
        /// adds a second entry for a slot that already exists.
        /// </summary>
        public void SetMenuContent(string slot, string content)
        {
            Menu m = Menus.Where(r => r.slot == slot).FirstOrDefault();

            if (m != null)
                m.content = content;
            else
            {
                m = new Menu { slot = slot, content = content };
                Menus.Add(m);
            }
        }

        /// <summary>
        /// A missing group reads as 0 and is not stored, so callers cannot tell it apart from a
        /// stored count of 0.
        /// </summary>
        public int GetServeCount(string group)
        {
            Serve s = Serves.Where(r => r.group == group).FirstOrDefault();

            if (s == null)
                return 0;

            return s.count;
        }

        /// <summary>
        /// Upsert like SetMenuContent: replaces the count of the first matching group or appends a
        /// new Serve.
        /// </summary>
        public void SetServeCount(string group, int count)
        {
            Serve s = Serves.Where(r => r.group == group).FirstOrDefault();

            if (s != null)
                s.count = count;
            else
            {
                s = new Serve { group = group, count = count };
                Serves.Add(s);
            }
        }

        /// <summary>
        /// Supplies no schema for IXmlSerializable.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Expects the reader on the Location start element, which is where XmlSerializer leaves
        /// it. It appends to the lists and does not clear them, so it assumes a freshly constructed
        /// instance. A missing or non-numeric number attribute makes int.Parse throw.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            number = int.Parse(reader.GetAttribute("number"));
            // Steps from the Location start tag to its first child, Upgrades.
            reader.Read();
            //Upgrades
            reader.ReadStartElement("Upgrades");
            if (!reader.IsEmptyElement)
            {
                while (reader.IsStartElement("upgrade"))
                {
                    Upgrades.Add(reader.ReadElementContentAsString());
                }
                // XmlWriter writes an empty list as a self-closing element, and ReadStartElement
                // has already consumed that. A closing tag is left to skip only when at least one
                // item was read.
                if (Upgrades.Count != 0)
                    reader.Read();
            }

            //Menus
            reader.ReadStartElement("Menus");
            if (!reader.IsEmptyElement)
            {
                while (reader.IsStartElement("Menu"))
                {
                    Menu menu = new Menu();
                    reader.ReadStartElement("Menu");

                    // Children are taken by position, not by name: slot first, then content, in
                    // the same order WriteXml uses.
                    menu.slot = reader.ReadElementContentAsString();
                    menu.content = reader.ReadElementContentAsString();

                    Menus.Add(menu);
                    // Consumes the closing Menu tag of this entry.
                    reader.ReadEndElement();
                }
                // Same rule as for Upgrades: only a non-empty list has a separate closing tag to
                // consume.
                if (Menus.Count != 0)
                    reader.ReadEndElement();
            }

            //Serves
            reader.ReadStartElement("Serves");
            if (!reader.IsEmptyElement)
            {
                while (reader.IsStartElement("Serve"))
                {
                    Serve serve = new Serve();
                    reader.ReadStartElement("Serve");

                    serve.group = reader.ReadElementContentAsString();
                    // The count is stored as text, so a non-integer value throws here.
                    serve.count = int.Parse(reader.ReadElementContentAsString());

                    Serves.Add(serve);
                    reader.ReadEndElement();
                }
                if (Serves.Count != 0)
                    reader.ReadEndElement();
            }

            //Levels
            reader.ReadStartElement("Levels");
            if (!reader.IsEmptyElement)
            {
                while (reader.IsStartElement("Level"))
                {
                    Level level = new Level();
                    reader.ReadStartElement("Level");

                    // Ten values are read strictly in WriteXml's order. A Level saved with number
                    // 2 and score 150 is restored field for field only if both methods keep the
                    // same sequence. The two flags go through bool.Parse, which accepts the
                    // True/False text that bool.ToString writes.
                    level.number = int.Parse(reader.ReadElementContentAsString());
                    level.score = int.Parse(reader.ReadElementContentAsString());
                    level.stars = int.Parse(reader.ReadElementContentAsString());
                    level.star1dif = int.Parse(reader.ReadElementContentAsString());
                    level.star2dif = int.Parse(reader.ReadElementContentAsString());
                    level.star3dif = int.Parse(reader.ReadElementContentAsString());
                    level.scenesPlayed = int.Parse(reader.ReadElementContentAsString());
                    level.mouse = bool.Parse(reader.ReadElementContentAsString());
                    level.diamond = bool.Parse(reader.ReadElementContentAsString());
                    level.levelCount = int.Parse(reader.ReadElementContentAsString());

                    Levels.Add(level);
                    reader.ReadEndElement(); //level
                }

                if (Levels.Count != 0)
                    reader.ReadEndElement();
            }

            //ChallengeLevels
            reader.ReadStartElement("ChallengeLevels");
            if (!reader.IsEmptyElement)
            {
                while (reader.IsStartElement("ChallengeLevel"))
                {
                    ChallengeLevel cLevel = new ChallengeLevel();
                    reader.ReadStartElement("ChallengeLevel");

                    // Challenge levels use the same positional reading: number, score, done,
                    // levelCount.
                    cLevel.number = int.Parse(reader.ReadElementContentAsString());
                    cLevel.score = int.Parse(reader.ReadElementContentAsString());
                    cLevel.done = bool.Parse(reader.ReadElementContentAsString());
                    cLevel.levelCount = int.Parse(reader.ReadElementContentAsString());

                    ChallengeLevels.Add(cLevel);
                    reader.ReadEndElement(); //level
                }
                if (ChallengeLevels.Count != 0)
                    reader.ReadEndElement();
            }

            //UnlockedProducts
            reader.ReadStartElement("UnlockedProducts");
            if (!reader.IsEmptyElement)
            {
                while (reader.IsStartElement("unlockedProduct"))
                {
                    UnlockedProducts.Add(reader.ReadElementContentAsString());
                }
                if (UnlockedProducts.Count != 0)
                    reader.Read();
            }

            //UnlockedSlots
            reader.ReadStartElement("UnlockedSlots");
            if (!reader.IsEmptyElement)
            {
                while (reader.IsStartElement("UnlockedSlot"))
                {
                    UnlockedSlots.Add(reader.ReadElementContentAsString());
                }
                if (UnlockedSlots.Count != 0)
                    reader.Read();
            }
            // Consumes the closing Location tag so the caller's reader continues at the next
            // sibling. When UnlockedSlots was empty, the Read above was skipped and this is the
            // only step past the list.
            reader.Read();
        }

        /// <summary>
        /// Mirror of ReadXml: writes the number attribute and then all seven wrapper elements in
        /// ReadXml's order. Each wrapper is written even when empty, because ReadStartElement
        /// throws if a wrapper is missing.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("number", number.ToString());
            //Upgrades
            writer.WriteStartElement("Upgrades");
            foreach (String upgrade in Upgrades)
            {
                writer.WriteElementString("upgrade", upgrade);
            }
            writer.WriteEndElement();

            //Menus
            writer.WriteStartElement("Menus");
            foreach (Menu m in Menus)
            {
                writer.WriteStartElement("Menu");
                writer.WriteElementString("slot", m.slot);
                writer.WriteElementString("content", m.content);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            //Serves
            writer.WriteStartElement("Serves");
            foreach (Serve s in Serves)
            {
                writer.WriteStartElement("Serve");
                writer.WriteElementString("group", s.group);
                writer.WriteElementString("count", s.count.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            //Levels
            writer.WriteStartElement("Levels");
            foreach (Level lvl in Levels)
            {
                writer.WriteStartElement("Level");
                writer.WriteElementString("number", lvl.number.ToString());
                writer.WriteElementString("score", lvl.score.ToString());
                writer.WriteElementString("stars", lvl.stars.ToString());
                writer.WriteElementString("star1dif", lvl.star1dif.ToString()); ;
                writer.WriteElementString("star2dif", lvl.star2dif.ToString());
                writer.WriteElementString("star3dif", lvl.star3dif.ToString());
                writer.WriteElementString("scenesPlayed", lvl.scenesPlayed.ToString());
                writer.WriteElementString("mouse", lvl.mouse.ToString()); ;
                writer.WriteElementString("diamond", lvl.diamond.ToString());
                writer.WriteElementString("levelCount", lvl.levelCount.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            //ChallengeLevels
            writer.WriteStartElement("ChallengeLevels");
            foreach (ChallengeLevel cLvl in ChallengeLevels)
            {
                writer.WriteStartElement("ChallengeLevel");
                writer.WriteElementString("number", cLvl.number.ToString());
                writer.WriteElementString("score", cLvl.score.ToString());
                writer.WriteElementString("done", cLvl.done.ToString());
                writer.WriteElementString("levelCount", cLvl.levelCount.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            //UnlockedProducts
            writer.WriteStartElement("UnlockedProducts");
            foreach (String upgrade in UnlockedProducts)
            {
                writer.WriteElementString("unlockedProduct", upgrade);
            }
            writer.WriteEndElement();

            writer.WriteStartElement("UnlockedSlots");
            foreach (String upgrade in UnlockedSlots)
            {
                writer.WriteElementString("UnlockedSlot", upgrade);
            }
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Pairs a slot key with its stored content; Location looks menus up by slot.
    /// </summary>
    public class Menu
    {
        public string slot;
        public string content;
    }

    /// <summary>
    /// Serve count for one group; group is the key Location uses for lookups.
    /// </summary>
    public class Serve
    {
        public string group;
        public int count;
    }

    /// <summary>
    /// Per-level record. number is the key used by Location's indexer, and every field is saved in
    /// the order WriteXml lists them.
    /// </summary>
    public class Level
    {
        public int number;
        public int score;
        public int stars;
        public int star1dif;
        public int star2dif;
        public int star3dif;
        public int scenesPlayed;
        public bool mouse;
        public bool diamond;
        public int levelCount;
    }

    /// <summary>
    /// Challenge-level record, serialized by position in Location the same way as Level.
    /// </summary>
    public class ChallengeLevel
    {
        public int number;
        public int score;
        public bool done;
        public int levelCount;
    }

}
