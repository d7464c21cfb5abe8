/*
 * Holds one player's saved state (currency, settings, seen hints, trophies and achievement
 * progress) and converts it to and from an XML string. The constructor picks normal or cheat
 * defaults from the profile name. The query and setter methods work on the in-memory lists.
 * FromString and ToString go through XmlSerializer, which calls ReadXml and WriteXml, so those two
 * methods must agree on attribute names and on the Hints, Trophies, Achievements element order.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PlayerProfileNS;
using System.Xml.Schema;



public class PlayerProfileData : IXmlSerializable
{
	public bool cheats;
	public int difficulty;
	public int money;
	public int premium;
	public bool introWatched;

	public bool tutorial = true;
	
	public List<string>  Hints 		= new List<string>();		// seen
	public List<string>  Trophies 	= new List<string>();		// has trophies
	public List<Achievement> Achievements 	= new List<Achievement>();

	public PlayerProfileData() { }

	/// <summary>
	/// Profile names starting with the "ch8tr" prefix get InitCheats (100000 money, 1000 premium,
	/// tutorial off); all others get Init.
	/// </summary>
	public PlayerProfileData( string name )
	{
		ProfileName = name;

		if( !ProfileName.StartsWith( "ch8tr" ) )
			Init();
		else
			InitCheats();
	}
	
	public string ProfileName { get; protected set; }
	
	public virtual void Init()
	{
		cheats = false;
		money = 0;
		premium = 0;

		tutorial = true;
	}

	public virtual void InitCheats()
	{
		cheats = true;
		money = 100000; 
		premium = 1000;

		tutorial = false;
	}
	
	public bool WasHintSeen( string id )
	{
		return Hints.Contains( id );
	}
	
	public bool HasTrophy( string id )
	{
		return Trophies.Contains( id );
	}

	public bool HasAchievement( string id )
	{
		Achievement achievement = Achievements.FirstOrDefault ( a => a.id == id );

		if (achievement == null) 
		{
			return false;
		}

		return achievement.completed;
	}

	/// <summary>
	/// Hints and Trophies act as sets here: repeated calls with the same id leave one entry.
	/// </summary>
	public void SetHintSeen( string id )
	{
		if( !Hints.Contains( id ) )
			Hints.Add( id );
	}
	
	public void SetHasTrophy( string id )
	{
		if( !Trophies.Contains( id ) )
			Trophies.Add( id );
	}

	/// <summary>
	/// Creates the entry on first use and then overwrites it, so UpdateAchievement("a", 3, false)
	/// followed by ("a", 5, true) leaves one entry with progress 5 and completed true.
	/// </summary>
	public void UpdateAchievement( string id, int progress,  bool completed )
	{
		Achievement achievement = Achievements.FirstOrDefault (a => a.id == id);

		if( achievement == null )
		{
			achievement = new Achievement();
			achievement.id = id;
			Achievements.Add( achievement );
		}

		achievement.progress = progress;
		achievement.completed = completed;
	}

	public static PlayerProfileData FromString( string str )
	{
        // new: we need a Type for the serilaizer
        Type type = PlayerProfile.PlayerProfileDataFactory != null ? PlayerProfile.PlayerProfileDataFactory.GetDataType() : typeof(PlayerProfileData);

        XmlSerializer ser = new XmlSerializer(type);
		StringReader reader = new StringReader(str);

		return (PlayerProfileData)ser.Deserialize(reader);
	}
	
	public override string ToString()
	{
		// GetType() is the runtime type, so a subclass serializes under its own type, matching
		// what FromString expects when the factory supplies that subclass.
		XmlSerializer ser = new XmlSerializer( GetType() );
		StringWriter writer = new StringWriter();
		ser.Serialize( writer, this );
		
		return writer.ToString();
	}
	
	// from XmlSerialization
	
	#region IXmlSerializable implementation
	
	public virtual XmlSchema GetSchema()
	{
		return null;
	}

	public virtual void ReadXml( XmlReader reader )
	{
		// Every attribute is required: a missing one reaches bool.Parse or int.Parse as null and
		// throws.
		ProfileName = reader.GetAttribute("ProfileName");
		cheats = bool.Parse( reader.GetAttribute("cheats") );
		tutorial = bool.Parse( reader.GetAttribute("tutorial") );
		difficulty = int.Parse( reader.GetAttribute("difficulty") );
		money = int.Parse (reader.GetAttribute("money"));
		premium = int.Parse (reader.GetAttribute("premium"));

		// Moves from the root element's attributes onto its first child, which must be Hints.
		reader.Read();
		
		// An empty list is written as a self-closing element, so it is skipped with a single Read
		// instead of a start/end pair.
		if (!reader.IsEmptyElement) 
		{
			reader.ReadStartElement("Hints");
			while( reader.IsStartElement("Hint") )
			{
				reader.ReadStartElement("Hint");
				Hints.Add( reader.ReadContentAsString() );
				reader.ReadEndElement();
			}
			// The closing tag is consumed only when at least one entry was read.
			if (Hints.Count != 0) {
				reader.ReadEndElement();
			}
		}
		else
			reader.Read();

		if (!reader.IsEmptyElement) 
		{
			reader.ReadStartElement("Trophies");
			while( reader.IsStartElement("Trophy") )
			{
				reader.ReadStartElement("Trophy");
				Trophies.Add( reader.ReadContentAsString() );
				reader.ReadEndElement();
			}
			if (Trophies.Count != 0) {
				reader.ReadEndElement();
			}
		}
		else
			reader.Read();

		if (!reader.IsEmptyElement) 
		{
			reader.ReadStartElement("Achievements");
			while (reader.IsStartElement ("Achievement")) 
			{
				Achievement achievement = new Achievement();

				// The child values are read by position in the order id, progress, completed,
				// regardless of their names.
				reader.ReadStartElement("Achievement");
				achievement.id 		  = reader.ReadElementContentAsString();
				achievement.progress  = int.Parse(reader.ReadElementContentAsString());
				achievement.completed = bool.Parse(reader.ReadElementContentAsString());

				Achievements.Add( achievement );

				reader.ReadEndElement();
			}
			if (Achievements.Count != 0) {
				reader.ReadEndElement();
			}
		}
	}
	
	public virtual void WriteXml( XmlWriter writer )
	{
		// for now, do this: we don't need variables here, because writer is text and variables of this class are accessible directly!
		
		writer.WriteAttributeString("ProfileName", ProfileName );
		// bool.ToString writes "True"/"False", which bool.Parse in ReadXml accepts.
		writer.WriteAttributeString("cheats", cheats.ToString() );
		writer.WriteAttributeString("tutorial", tutorial.ToString() );
		writer.WriteAttributeString("difficulty", difficulty.ToString() );
		writer.WriteAttributeString("money", money.ToString() );
		writer.WriteAttributeString("premium", premium.ToString() );
		
		// The element order must stay Hints, Trophies, Achievements, because ReadXml reads them
		// positionally in that sequence.
		writer.WriteStartElement("Hints");
		foreach( string entry in Hints )
			writer.WriteElementString("Hint", entry );
		writer.WriteEndElement();
		
		writer.WriteStartElement("Trophies");
		foreach( string entry in Trophies )
			writer.WriteElementString("Trophy", entry );
		writer.WriteEndElement();
		
		writer.WriteStartElement("Achievements");

		foreach( Achievement achievement in Achievements )
		{
			writer.WriteStartElement("Achievement");
			writer.WriteElementString("id", achievement.id );
			writer.WriteElementString("progress", achievement.progress.ToString() );
			writer.WriteElementString("completed", achievement.completed.ToString() );
			writer.WriteEndElement();
		}

		writer.WriteEndElement();
	}

	#endregion
}
