/*
 * Singleton that keeps player profiles and the audio and display settings in PlayerPrefs. Profile
 * names are stored as one newline-separated string under PLAYER_PROFILE_LIST. Each profile's
 * serialized data is stored under PLAYER_PROFILE_PREFIX plus its name, and the selected name under
 * PLAYER_PROFILE_CURRENT. SelectProfile loads one profile into the static data field, saving the
 * previous one first, and SaveProfile writes it back. Writes only mark the instance dirty; Update
 * flushes PlayerPrefs to disk once per frame when needed, and OnDestroy saves the current profile.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

/// <summary>
/// Keeps player profiles, audio and display settings.
/// </summary>
public class PlayerProfile : Singleton<PlayerProfile>
{
	public const string PLAYER_PROFILE_CURRENT 		= "PlayerProfileCurrent";
	public const string PLAYER_PROFILE_LIST			= "PlayerProfileList";
	public const string PLAYER_PROFILE_PREFIX		= "PlayerProfile_";

	// for now, just extend this object for other profile data!
	private static PlayerProfileData data;

	// set this before any access
	public static IPlayerProfileDataFactory PlayerProfileDataFactory;

	/// <summary>
	/// Lets the game supply its own PlayerProfileData subclass; CreateProfile falls back to the
	/// base type when no factory is set.
	/// </summary>
	public interface IPlayerProfileDataFactory
	{
		string GetDefaultPlayerName();
		PlayerProfileData CreatePlayerProfileData( string profileName );
        Type GetDataType();
	}

	/// <summary>
	/// Null until SelectProfile runs, and null again after the loaded profile is deleted.
	/// </summary>
	public static PlayerProfileData Data
	{
		get { return data; }
	}

	// Audio
	public const string VOLUME_SOUND   = "VolumeSound";
	public const string VOLUME_MUSIC   = "VolumeMusic";
	public const string MUTE_SOUND     = "MuteSound";
	public const string MUTE_MUSIC     = "MuteMusic";

	/// <summary>
	/// On first read a missing key is written with the 0.5 default and marked for saving, so later
	/// reads return the stored value.
	/// </summary>
	public float VolumeSound
	{
		get 
		{
			if( !PlayerPrefs.HasKey( VOLUME_SOUND ) )
			{
				PlayerPrefs.SetFloat(VOLUME_SOUND, 0.5f );
				dirty = true;
			}

			return PlayerPrefs.GetFloat( VOLUME_SOUND ); 
		}
		set { PlayerPrefs.SetFloat( VOLUME_SOUND, value ); dirty = true; }
	}

	public float VolumeMusic
	{
		get {
			if (!PlayerPrefs.HasKey (VOLUME_MUSIC)) {
				PlayerPrefs.SetFloat (VOLUME_MUSIC, 0.5f);
				dirty = true;
			}

			return PlayerPrefs.GetFloat (VOLUME_MUSIC);
		}
		set { PlayerPrefs.SetFloat( VOLUME_MUSIC, value ); dirty = true; }
	}

	public bool MuteSound 
	{  
		// A missing key reads as 0, so both mute flags default to false.
		get { return PlayerPrefs.GetInt( MUTE_SOUND ) > 0; }  
		set { PlayerPrefs.SetInt( MUTE_SOUND, value ? 1 : 0 ); dirty = true; }
	}

	public bool MuteMusic 
	{  
		get { return PlayerPrefs.GetInt( MUTE_MUSIC ) > 0; }  
		set { PlayerPrefs.SetInt( MUTE_MUSIC, value ? 1 : 0 ); dirty = true; }
	}

	// Fullscreen
	public const string FULLSCREEN = "Fullscreen";
	public const string RESOLUTION_FULLSCREEN_X	   = "ResolutionFullscreenX";
	public const string RESOLUTION_FULLSCREEN_Y	   = "ResolutionFullscreenY";
	public const string RESOLUTION_WINDOWED_X      = "ResolutionWindowedX";
	public const string RESOLUTION_WINDOWED_Y      = "ResolutionWindowedY";

	/// <summary>
	/// A missing key reads as 0, so windowed is the default.
	/// </summary>
	public bool Fullscreen 
	{ 
		get { return PlayerPrefs.GetInt(FULLSCREEN) > 0; }  
		set { PlayerPrefs.SetInt(FULLSCREEN, value ? 1 : 0); dirty = true; }
	}

	/// <summary>
	/// Fullscreen and windowed sizes are kept under separate keys; the two-argument overloads
	/// choose the set from the stored Fullscreen flag.
	/// </summary>
	public void SetResolution( int x, int y, bool fullscreen )
	{
		if( fullscreen )
		{
			PlayerPrefs.SetInt( RESOLUTION_FULLSCREEN_X, x );
			PlayerPrefs.SetInt( RESOLUTION_FULLSCREEN_Y, y );
		}
		else
		{
			PlayerPrefs.SetInt( RESOLUTION_WINDOWED_X, x );
			PlayerPrefs.SetInt( RESOLUTION_WINDOWED_Y, y );
		}

		dirty = true;
	}

	/// <summary>
	/// A size that was never set reads as 0 by 0.
	/// </summary>
	public void GetResolution( out int x, out int y, bool fullscreen )
	{
		if( fullscreen )
		{
			x = PlayerPrefs.GetInt( RESOLUTION_FULLSCREEN_X );
			y = PlayerPrefs.GetInt( RESOLUTION_FULLSCREEN_Y );
		}
		else
		{
			x = PlayerPrefs.GetInt( RESOLUTION_WINDOWED_X );
			y = PlayerPrefs.GetInt( RESOLUTION_WINDOWED_Y );
		}
	}

	public void SetResolution( int x, int y )
	{
		SetResolution( x, y, fullscreen:Fullscreen );
	}

	public void GetResolution( out int x, out int y )
	{
		GetResolution( out x, out y, fullscreen:Fullscreen );
	}

	/// <summary>
	/// Set by each write; Update clears it and calls PlayerPrefs.Save, so writes made in the same
	/// frame are saved together.
	/// </summary>
	protected bool dirty;

	/// <summary>
	/// Reloads the last current profile. If SelectProfile throws because that name is no longer
	/// listed, the first listed profile is selected instead.
	/// </summary>
	void Awake( )
	{
		// select current
		string currentProfileName = PlayerPrefs.GetString( PLAYER_PROFILE_CURRENT );

		try
		{
			if( currentProfileName != string.Empty )
				SelectProfile( currentProfileName );
		}
		catch
		{
			currentProfileName = ProfileArray.First();
			SelectProfile( currentProfileName );
		}
	}

	void Update( )
	{
		if( dirty )
		{
			dirty = false;
			PlayerPrefs.Save();
		}
	}

	public string[] ProfileArray
	{
		// RemoveEmptyEntries drops the empty item left by the leading newline that CreateProfile
		// writes; e.g. a newline, A, a newline, B gives A and B.
		get { return PlayerPrefs.GetString( PLAYER_PROFILE_LIST ).Split( new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries ); }
	}

	public bool HasCurrentProfile()
	{
		return PlayerPrefs.GetString( PLAYER_PROFILE_CURRENT ) != string.Empty;
	}

	public void CreateProfile( string profileName )
	{
		// some rules
		profileName = profileName.Replace( '\n', ' ' );

		string profiles = PlayerPrefs.GetString( PLAYER_PROFILE_LIST );
		string[] parsedProfiles = profiles.Split( '\n' );

		// PlayerProfileNew catches this exception to show its name-taken label.
		if( parsedProfiles.Any( p => p == profileName ) )
			throw new ArgumentException( "profile '" + profileName + "' already exists" );

		// create a new player profile and store it as a string
		PlayerProfileData profileData = PlayerProfileDataFactory != null ? PlayerProfileDataFactory.CreatePlayerProfileData( profileName ) : new PlayerProfileData( profileName );
		PlayerPrefs.SetString( PLAYER_PROFILE_PREFIX + profileName, profileData.ToString() );

		// add to the list
		PlayerPrefs.SetString( PLAYER_PROFILE_LIST, profiles + "\n" + profileName );
		dirty = true;
	}
	
	/// <summary>
	/// Rebuilds the list without the given name and joins the remaining names with newlines. An
	/// empty first entry adds nothing while the rebuilt string is still empty. An unknown name
	/// throws. Once the list is empty, the current key is cleared, so HasCurrentProfile returns
	/// false.
	/// </summary>
	public void DeleteProfile( string profileName )
	{
		string profiles = PlayerPrefs.GetString( PLAYER_PROFILE_LIST );
		string[] parsedProfiles = profiles.Split( '\n' );

		profiles = "";

		bool found = false;

		foreach( string parsedProfile in parsedProfiles)
		{
			if( parsedProfile == profileName )
			{
				found = true;
			}
			else 
			{
				profiles += ( profiles == string.Empty ? parsedProfile : '\n' + parsedProfile );
			}
		}

		if( found )
		{
			PlayerPrefs.SetString( PLAYER_PROFILE_LIST, profiles );
			dirty = true;

			if( data != null && data.ProfileName == profileName )
			{
				data = null;
				data = PlayerProfile.Data; // create a new data
			}
		}
		else
		{
			throw new ArgumentException( '\'' + profileName + "' doesn't exist" );
		}
		if (ProfileArray.Length == 0) {
			PlayerPrefs.SetString (PLAYER_PROFILE_CURRENT, String.Empty);
		}
	}
	
	/// <summary>
	/// Throws ArgumentException for a name that is not listed. Otherwise it saves the previous
	/// data, parses the new data from the name's prefixed key and stores the name as current.
	/// </summary>
	public void SelectProfile( string profileName )
	{
		string profiles = PlayerPrefs.GetString( PLAYER_PROFILE_LIST );
		string[] parsedProfiles = profiles.Split( '\n' );

		bool found = false;

		foreach( string parsedProfile in parsedProfiles )
		{
			if( parsedProfile == profileName )
			{
				found = true;
			}
		}

		if( found )
		{
			// save data if profile is different (this will be the case most of the times)
			if( data != null )
				SaveProfile();

			// switch profile
			string profileDataStr = PlayerPrefs.GetString( PLAYER_PROFILE_PREFIX + profileName );
			data = PlayerProfileData.FromString( profileDataStr );
			
			PlayerPrefs.SetString( PLAYER_PROFILE_CURRENT, profileName );
			dirty = true;
		}
		else
		{
			throw new ArgumentException( '\'' + profileName + "' doesn't exist" );
		}
	}

	/// <summary>
	/// Writes the loaded data under its own prefixed key. It does nothing when no data is loaded,
	/// and it throws if the name is no longer in the list.
	/// </summary>
	public void SaveProfile( )
	{
		if( data == null )
			return;

		// get current profile
		string currentProfileName = data.ProfileName;

		string profiles = PlayerPrefs.GetString( PLAYER_PROFILE_LIST );
		List<string> parsedProfiles = profiles.Split( '\n' ).ToList();

		bool found = false;

		foreach( string parsedProfile in parsedProfiles )
		{
			if( parsedProfile == currentProfileName )
			{
				found = true;
			}
		}
		
		if( found )
		{
			PlayerPrefs.SetString( PLAYER_PROFILE_PREFIX + currentProfileName, data.ToString() );
			dirty = true;
		}
		else
		{
			throw new ArgumentException( '\'' + currentProfileName + "' doesn't exist" );
		}
	}

	/// <summary>
	/// Saves when a current profile name is stored.
	/// </summary>
	public void OnDestroy( )
	{
		// save if current profile
		if( HasCurrentProfile() )
			SaveProfile();
	}
}
