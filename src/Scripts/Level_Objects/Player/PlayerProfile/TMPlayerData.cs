/*
 * Holds a player's profile data. It adds an id, creation time, play count, last-level values and
 * per-location records to the fields inherited from PlayerProfileData. A nested factory lets the
 * profile system create instances and learn their type. ReadXml and WriteXml store the single
 * values as attributes of the profile element, then write the Hints, Trophies, Achievements and
 * Locations lists as child elements in that order. Each Location is handed to an XmlSerializer,
 * which in turn calls Location's own ReadXml and WriteXml.
 */
using PlayerProfileNS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

public class TMPlayerData : PlayerProfileData, IXmlSerializable
{
    public string id;
    public string dateCreated;
    public int playCount;

    public bool wasLastLevelAnimated = true;
    public string lastLevel = string.Empty;

    public List<PlayerProfileNS.Location> Locations = new List<PlayerProfileNS.Location>();

    /// <summary>
    /// Factory for the profile system: supplies the default name, builds new profiles through the
    /// name constructor and reports TMPlayerData as the data type.
    /// </summary>
    public class TMPlayerDataFactory : PlayerProfile.IPlayerProfileDataFactory
    {

        public string GetDefaultPlayerName()
        {
            return "Meggie";
        }

        public PlayerProfileData CreatePlayerProfileData(string profileName)
        {
            return new TMPlayerData(profileName);
        }

        public Type GetDataType()
        {
            return typeof(TMPlayerData);
        }
    }
    

    /// <summary>
    /// Parameterless constructor required by XmlSerializer. It leaves id and dateCreated unset and
    /// does not call Init, so every value comes from ReadXml.
    /// </summary>
    public TMPlayerData()
    {

    }


    public TMPlayerData(string name)
    {
        ProfileName = name;
        // The id joins the profile name with Unity's device identifier, so the same name on
        // another device gives a different id.
        id = name+SystemInfo.deviceUniqueIdentifier;
        // Creation time is kept as a UTC string to the minute, in yyyy-MM-dd HH:mm form.
        dateCreated = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm");

        // Profiles whose name starts with this literal prefix run InitCheats instead of Init.
        if(!ProfileName.StartsWith("ch8tr"))
            Init();
        else
            InitCheats();
    }

    public override void Init()
    {
        base.Init();
    }

    public override void InitCheats()
    {
        base.InitCheats();
    }

    /// <summary>
    /// Get-or-create lookup like Location's level indexer: an unknown number appends a new empty
    /// Location, which is then saved with the profile.
    /// </summary>
    public PlayerProfileNS.Location this[int index]
    {
        get
        {
            PlayerProfileNS.Location l = Locations.Where(r => r.number == index).FirstOrDefault();
            if (l == null)
            {
                 l = new PlayerProfileNS.Location { number = index };
                 Locations.Add(l);

            }
            return l;
        }
    }

    public override XmlSchema GetSchema()
    {
        return null;
    }

    /// <summary>
    /// Reads the attributes of the profile element first, then its child lists. Any exception is
    /// caught and logged, for example a missing attribute that reaches bool.Parse or int.Parse as
    /// null. Fields read before the failure keep their new values, and the rest keep their previous
    /// ones.
    /// </summary>
    public override void ReadXml(XmlReader reader)
    {
        try
        {
            ProfileName = reader.GetAttribute("ProfileName");
            cheats = bool.Parse(reader.GetAttribute("cheats"));
            tutorial = bool.Parse(reader.GetAttribute("tutorial"));
            difficulty = int.Parse(reader.GetAttribute("difficulty"));
            money = int.Parse(reader.GetAttribute("money"));
            premium = int.Parse(reader.GetAttribute("premium"));
            wasLastLevelAnimated = bool.Parse(reader.GetAttribute("wasLastLevelAnimated"));
            lastLevel = reader.GetAttribute("lastLevel");
            introWatched = bool.Parse(reader.GetAttribute("introWatched"));
            id = reader.GetAttribute("id");
            dateCreated = reader.GetAttribute("dateCreated");
            playCount = int.Parse(reader.GetAttribute("playCount"));
            // Moves from the profile start tag to its first child, Hints.
            reader.Read();

            // Hints
            reader.ReadStartElement("Hints");
            if (!reader.IsEmptyElement)
            {
                while (reader.IsStartElement("Hint"))
                {
                    Hints.Add(reader.ReadElementContentAsString());
                }
                // Only a non-empty list still has a closing tag to read; an empty list was written
                // self-closing and has already been consumed.
                if (Hints.Count != 0)
                    reader.Read();
            }

            // Trophies
            reader.ReadStartElement("Trophies");
            if (!reader.IsEmptyElement)
            {
                while (reader.IsStartElement("Trophy"))
                {
                    Trophies.Add(reader.ReadElementContentAsString());
                }
                if (Trophies.Count != 0)
                    reader.Read();
            }

            reader.ReadStartElement("Achievements");
            if (!reader.IsEmptyElement)
            {
                while (reader.IsStartElement("Achievement"))
                {
                    Achievement achievement = new Achievement();
                    reader.ReadStartElement("Achievement");

                    achievement.id = reader.ReadElementContentAsString();
                    // Achievement children are read by position: id, progress, completed.
                    achievement.progress = int.Parse(reader.ReadElementContentAsString());
                    achievement.completed = bool.Parse(reader.ReadElementContentAsString());
                    Achievements.Add(achievement);

                    reader.ReadEndElement(); 
                }
                if (Achievements.Count != 0)
                    reader.ReadEndElement(); 
            }

            reader.ReadStartElement("Locations");
            if (!reader.IsEmptyElement)
            {
                while (reader.IsStartElement("Location"))
                {
                    // Each Location element goes to a new XmlSerializer, which calls
                    // Location.ReadXml and leaves the reader after that element. The loop
                    // therefore stops at the first node that is not a Location.
                    XmlSerializer s = new XmlSerializer(typeof(PlayerProfileNS.Location));
                    Locations.Add((PlayerProfileNS.Location)(s.Deserialize(reader)));
                }

                // Steps past the next closing tag. That is the Locations tag when the list had
                // entries, and otherwise the profile element's own closing tag.
                reader.Read();
            }
            else
                reader.Read();
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message + e.StackTrace);
            Debug.LogError("Your profile data is corrupted, please make a fresh profile. BIG SORRY");
        }
    }

    /// <summary>
    /// Writes the layout that ReadXml expects. Every attribute is always written, because ReadXml
    /// parses each one and a missing one aborts the rest of the read.
    /// </summary>
    public override void WriteXml(XmlWriter writer)
    {
        // PlayerData attributes
        writer.WriteAttributeString("ProfileName", ProfileName);
        writer.WriteAttributeString("cheats", cheats.ToString());
        writer.WriteAttributeString("tutorial", tutorial.ToString());
        writer.WriteAttributeString("difficulty", difficulty.ToString());
        writer.WriteAttributeString("money", money.ToString());
        writer.WriteAttributeString("premium", premium.ToString());
        writer.WriteAttributeString("wasLastLevelAnimated", wasLastLevelAnimated.ToString());
        writer.WriteAttributeString("lastLevel", lastLevel);
        writer.WriteAttributeString("introWatched", introWatched.ToString());
        writer.WriteAttributeString("id", id);
        writer.WriteAttributeString("dateCreated", dateCreated);
        writer.WriteAttributeString("playCount", playCount.ToString());
        
        //Hints
        writer.WriteStartElement("Hints");
        foreach (string s in Hints)
        {
            writer.WriteElementString("Hint", s);
        }
        writer.WriteEndElement();

        //Trophies
        writer.WriteStartElement("Trophies");
        foreach (string t in Trophies)
        {
            writer.WriteElementString("Trophy", t);
        }
        writer.WriteEndElement();

        //Achievement
        writer.WriteStartElement("Achievements");
        foreach (Achievement ach in Achievements)
        {
            writer.WriteStartElement("Achievement");
            writer.WriteElementString("id", ach.id);
            writer.WriteElementString("progress", ach.progress.ToString());
            writer.WriteElementString("completed", ach.completed.ToString());
            writer.WriteEndElement();
        }
        writer.WriteEndElement();

        //Locations
        writer.WriteStartElement("Locations");
        foreach (PlayerProfileNS.Location location in Locations)
        {
            // A separate serializer for each location produces one Location element through
            // Location.WriteXml.
            XmlSerializer s = new XmlSerializer(typeof(PlayerProfileNS.Location));
            s.Serialize(writer, location);
        }
        writer.WriteEndElement();
    }
}
