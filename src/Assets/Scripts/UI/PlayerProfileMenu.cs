/*
 * Menu that lists stored player profiles on plates and lets the player pick one as current, delete
 * one after a confirmation, or open the new-name menu. Each time it is shown, LoadProfileList
 * fills the plates from PlayerProfile.ProfileArray, records the profile count through
 * CheckCapacity, and then FindAndCheckSelectedPlayer highlights the current profile and may start
 * achievement data once. Deleting goes through DeletaButtonHandler, the ConfirmationMenu and
 * OnYesButton before DeleteProfile runs. _selectedProfile is shared state: plate focus sets it,
 * and selection and deletion read it.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Linq;

public delegate void PlayerSelectEvHandler();
public delegate void PlayerSelectNameEvHandler( string playerName );
		
public class PlayerProfileMenu : BaseMenu 
{
	/// <summary>
	/// Static, so listeners need no reference to the menu instance; OnPlayerNameSelectEv also fires
	/// with an empty string once no current profile is left.
	/// </summary>
	public static PlayerSelectEvHandler OnPlayerSelectEv;
	public static PlayerSelectNameEvHandler OnPlayerNameSelectEv;

	/// <summary>
	/// LoadProfileList clears every plate first, then fills them from index 0 in list order.
	/// </summary>
	public PlayerProfilePlate[] profilePlates = new PlayerProfilePlate[5];

	private int _maxProfiles = 5;

	public Button backButton;
	public Button newNameButton;
	public Button deleteButton;
	public Button selectButton;

	public PlayerProfileNew enterNameMenu;
	public ConfirmationMenu confirmationMenu;

	/// <summary>
	/// Set by CheckCapacity to true once the stored profile count reaches _maxProfiles.
	/// </summary>
	public bool isFull = false;
	/// <summary>
	/// Holds the number of stored profiles, which is also the index of the first free plate;
	/// NewNameButtonHandler compares it to _maxProfiles.
	/// </summary>
	private int _currentEmptyPlate;
	private string _currentProfile;
	private string _selectedProfile;

	[SerializeField]
	private GameObject _mouseInputBlocker;

	private bool collectiblesDataInitialized;
	private bool _newProfile;

	/// <summary>
	/// Static, so the name taken in DeletaButtonHandler is still held when the confirmation's yes
	/// reaches DeleteProfile.
	/// </summary>
	private static string _profileToDelete;

	/// <summary>
	/// Runs after the confirmation. Focus then moves to the first remaining profile. If no current
	/// profile is left, listeners get an empty name and the new-name menu opens in the mode that
	/// disables cancel and back. The plates are rebuilt last.
	/// </summary>
	public void DeleteProfile()
	{
		Singleton<PlayerProfile>.Instance.DeleteProfile( _profileToDelete );

		string[] profileSes = Singleton<PlayerProfile>.Instance.ProfileArray;
		if( profileSes.Length > 0 )
		{
			SwitchFocusedPlate( profileSes[ 0 ] );
		}

		if( Singleton<PlayerProfile>.Instance.HasCurrentProfile() == false )
		{
			if( OnPlayerNameSelectEv != null )OnPlayerNameSelectEv( string.Empty );
			
			NewNameButtonHandler( true );
		}

		LoadProfileList();
	}

	public void SelectProfile()
	{
		// Stays true for two seconds after a selection; the delayed call below resets it.
		_newProfile = true;
		Singleton<PlayerProfile>.Instance.SelectProfile( _selectedProfile );

		// Achievement data is refreshed after the switch, so it reads the PlayerProfile.Data that
		// was just loaded.
		Singleton<AchievementManager>.Instance.UpdateProfileData();
		Singleton<AchievementManager>.Instance.UpdateProfileAchievementData(PlayerProfile.Data);

		// Listeners are notified before the menu closes.
		if( OnPlayerNameSelectEv != null )OnPlayerNameSelectEv( _selectedProfile );
		if( OnPlayerSelectEv != null ) OnPlayerSelectEv();

		CloseButtonhandler();

		// set busy box later again to false
		Utils.DelayedCall ( this , 2.0f , () => 
		                                { 
											_newProfile = false; 
										} );
	}

	/// <summary>
	/// An empty name means there is nothing to focus, so the new-name menu opens instead. Otherwise
	/// only plates whose text matches are activated. If none matches, _selectedProfile keeps its
	/// old value and is still copied to _currentProfile.
	/// </summary>
	public void SwitchFocusedPlate( string focuseProfileName )
	{
		if( focuseProfileName == string.Empty ) 
		{
			NewNameButtonHandler( false );
			return;
		}

		foreach( PlayerProfilePlate plate in profilePlates )
		{
			if( plate.profileName.text == focuseProfileName )
			{
				plate.SwitchActive( true );
				_selectedProfile = plate.profileName.text;
			}
			else 
			{
				plate.SwitchActive( false );
			}
		}

		_currentProfile = _selectedProfile;
	}

	/// <summary>
	/// Highlights the plate whose text equals the stored current-profile name. If none matches, the
	/// last non-empty plate is picked; e.g. with plates A, B and an empty one, B becomes current
	/// and selected.
	/// </summary>
	public void FindAndCheckSelectedPlayer()
	{
		bool foundProfile = false;

		if( Singleton<PlayerProfile>.Instance.HasCurrentProfile() )
		{
			string currentProfileName = PlayerPrefs.GetString( "PlayerProfileCurrent");

			foreach( PlayerProfilePlate plate in profilePlates )
			{
				if( plate.profileName.text == currentProfileName )
				{
					// This guard stops two empty strings from matching, which would otherwise
					// select a blank plate.
					if( plate.profileName.text != string.Empty && currentProfileName != string.Empty )
					{
						plate.SwitchActive( true );

						_currentProfile = plate.profileName.text;
						_selectedProfile = _currentProfile;
						foundProfile = true;
					}
				}
				else 
				{
					plate.SwitchActive( false );
				}
			}
			if( foundProfile == false )
			{
				PlayerProfilePlate profile = profilePlates.Last( p => !string.IsNullOrEmpty( p.profileName.text ) );
				_currentProfile = profile.profileName.text;
				_selectedProfile = _currentProfile;
				foundProfile = true;

				profile.SwitchActive( true );
			}
		}	
		else 
		{
			foreach( PlayerProfilePlate plate in profilePlates )
			{ plate.SwitchActive( false ); }
		}

		
		InitializeCollectiblesDate( foundProfile );
	}
	

	
	/// <summary>
	/// Initializes AchievementManager only the first time a profile is found;
	/// collectiblesDataInitialized stops later calls on this instance from running it again.
	/// </summary>
	public void InitializeCollectiblesDate( bool foundProfile )
	{
		if (foundProfile && !collectiblesDataInitialized) 
		{
			AchievementManager.Instance.Init();
			AchievementManager.Instance.Initialize();
			
			collectiblesDataInitialized = true;
		}	
	}
	
	/// <summary>
	/// Builds a compacted array without empty names; e.g. profiles A, B, C give a count of 3 and
	/// fill plates 0 to 2. Capacity and the highlighted plate are then updated from that count.
	/// </summary>
	private void LoadProfileList()
	{
		foreach( PlayerProfilePlate plate in profilePlates )
		{
			plate.ClearPlate();
		}

		string[] profileSes = Singleton<PlayerProfile>.Instance.ProfileArray;
		int emptyIndex = profileSes.Length;

		for( int i = 0; i < profileSes.Length; i++ )
		{
			if( profileSes[ i ] == string.Empty )
			{
				emptyIndex--;
			}
		}

		string[] sortedProfiles = new string[ emptyIndex ];
		int sortedIndex = 0;

		for( int i = 0; i < profileSes.Length; i++ )
		{
			if( profileSes[ i ] != string.Empty )
			{
				sortedProfiles[ sortedIndex ] = profileSes[ i ];
				sortedIndex ++;
			}
		}

		sortedIndex = 0;
		for( int i = 0 ; i < sortedProfiles.Length; i++ )
		{
			if( sortedProfiles[ i ] != string.Empty )
			{
				profilePlates[ sortedIndex ].AddProfileToPlate( sortedProfiles[ i ] );
				sortedIndex ++;
			}
		}

		CheckCapacity( emptyIndex );
		FindAndCheckSelectedPlayer();
	}

	/// <summary>
	/// The argument is the profile count: with a limit of 5, a count of 5 sets isFull and a count
	/// of 4 clears it. A negative value keeps the previous count.
	/// </summary>
	private void CheckCapacity( int emptyIndex )
	{
		if( emptyIndex >= 0 ) _currentEmptyPlate = emptyIndex;
		if( _currentEmptyPlate >= _maxProfiles ) isFull = true;
		else isFull = false;
	}

	private void Start()
	{
		// The menu references are looked up once the PersistentUI scene has loaded, replacing any
		// values set in the inspector.
		Singleton<BaseSceneManager>.Instance.DoWhenSceneLoaded("PersistentUI", () => 
		{
			confirmationMenu = Singleton<BaseUIManager>.Instance.GetMenu<ConfirmationMenu>();
			enterNameMenu = Singleton<BaseUIManager>.Instance.GetMenu<PlayerProfileNew>();
		});
	}

	/// <summary>
	/// This menu is passed as the confirmation's receiver, so its OnYesButton runs DeleteProfile
	/// for the stored name.
	/// </summary>
	public void DeletaButtonHandler()
	{
		Singleton<BaseUIManager>.Instance.ChangeFSMState("OnDeleteBtn");

		_profileToDelete = _selectedProfile;
		confirmationMenu.Confirm( "deleteProfile", this, _selectedProfile );
	}

	public override void OnYesButton ()
	{
		base.OnYesButton ();

		DeleteProfile();
	}

	#region BaseMenu

	public override void OnStart()
	{
		base.OnStart();

		// The blocker stays on while the menu is open; OnComplete and CloseButtonhandler turn it
		// off.
		if( !_mouseInputBlocker.activeSelf )
			_mouseInputBlocker.SetActive( true );

		Singleton<LangManager>.Instance.TranslateTextObjects(gameObject);

		Show();
	}

	public override void OnShowStart()
	{
		base.OnShowStart();
		// Rebuilt on every show, so the plates reflect profiles that were created or deleted
		// elsewhere.
		LoadProfileList();
	}

	public override void OnShowComplete()
	{
		base.OnShowComplete();

		// With no current profile, the player goes straight to name entry with cancel and back
		// disabled.
		if( !Singleton<PlayerProfile>.Instance.HasCurrentProfile() )
		{
			NewNameButtonHandler( true );
		}
	}

	public override void OnHideStart()
	{
		base.OnHideStart();
	}

	public override void OnHideComplete ()
	{
		base.OnHideComplete ();

		OnComplete();
	}

	public override void OnComplete ()
	{
		// An error while turning off the blocker is logged with its stack trace instead of
		// propagating out of the hide callback.
		try
		{
			if( _mouseInputBlocker.activeSelf )
				_mouseInputBlocker.SetActive( false );
		}
		catch( System.Exception exc )
		{
			Debug.LogError( exc.Message + exc.StackTrace );
		}
	}


	public void CloseButtonhandler()
	{
		Singleton<BaseUIManager>.Instance.ChangeFSMState("OnComplete");
		Hide();

		if( _mouseInputBlocker.activeSelf )
			_mouseInputBlocker.SetActive( false );
	}

	/// <summary>
	/// Opens name entry only while the profile count is below _maxProfiles; at the limit it only
	/// logs an error. noProfiles is passed on to lock cancel and back.
	/// </summary>
	public void NewNameButtonHandler( bool noProfiles = false )
	{
		if( _currentEmptyPlate < _maxProfiles )
		{
			enterNameMenu.ResetFields( noProfiles );

			Singleton<BaseUIManager>.Instance.ChangeFSMState("OnNewName");

			Hide();

		}
		else 
		{
			Debug.LogError( "To many profiles. Please delete one of the existing profiles." );
		}
	}
	#endregion

	/// <summary>
	/// Exit behaves like the close button.
	/// </summary>
	public override void OnExitButton()
	{
		CloseButtonhandler();
	}
}
