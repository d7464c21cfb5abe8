/*
 * Keeps the achievement and trophy definitions read from AchievementsSheet, and applies progress
 * changes to the current player profile's achievement records. Initialize refreshes the cached
 * profile on every call but builds the definition dictionaries only once, and
 * UpdateAchievementProgress, GetUnseenAchievementsCount and the tile lookups that index
 * achievements and trophies depend on those dictionaries. UpdateAchievementProgress adds progress,
 * caps it at the required value, marks completion, shows a popup, raises OnAchiUnlockedEv and
 * saves. Validate recounts diamonds, three-star levels, mice and completed challenges from the
 * profile's locations and feeds any shortfall back through UpdateAchievementProgress.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Signature for OnAchiUnlockedEv, which receives the unlocked id and its sheet definition.
/// </summary>
public delegate void AchievementEventHandler(string achiId, AchievementData data);
public class AchievementManager : Singleton<AchievementManager>
{
	public AchievementManager()
	{

	}
	
    #region Init&Initialize
    public override void Init()
    {
        base.Init();
    }

    private bool _isInit;
    public void Initialize()
    {
        UpdateProfileData();
        // The profile refresh above runs before this guard, so a later call after a profile switch
        // still updates _profileData even though the sheets are not reloaded.
        if (_isInit)
        {
            return;
        }
        _isInit = true;

        Singleton<AchievementsSheet>.Instance.Init();
        Singleton<AchievementsSheet>.Instance.Initialize();

        _achievementsSheet = Singleton<AchievementsSheet>.Instance.achievements;
        foreach (var id in Singleton<AchievementsSheet>.Instance.achiIdList)
        {
            // The ids come from the sheet's own keys, so each lookup here succeeds. The _isInit
            // guard keeps a repeat call from adding the same key again, which would make Add
            // throw.
            achievements.Add(id, new AchievementData(_achievementsSheet[id], false));
        }

        _trophySheet = Singleton<AchievementsSheet>.Instance.trophies;
        foreach (var id in Singleton<AchievementsSheet>.Instance.trophyIdList)
        {
            trophies.Add(id, new TrophyData(_trophySheet[id], false));
        }
    }
    #endregion

    #region Data

        Sheet _achievementsSheet;
        Sheet _trophySheet;
        PlayerProfileData _profileData;

        /// <summary>
        /// Keyed by achievement id. AchievementData.Value is the required amount that progress is
        /// capped at, and a negative Value makes UpdateAchievementProgress ignore the achievement.
        /// </summary>
        public Dictionary<string, AchievementData> achievements = new Dictionary<string, AchievementData>();
        /// <summary>
        /// Keyed by trophy id. TrophyObject reads Cost from here and hides any trophy whose cost is
        /// not above 0.
        /// </summary>
        public Dictionary<string, TrophyData> trophies = new Dictionary<string, TrophyData>();

        /// <summary>
        /// Updates <c>profileData</c> with contents of <c>PlayerProfile.Data</c>
        /// </summary>
        public void UpdateProfileData()
        {
            _profileData = PlayerProfile.Data;
        }

        /// <summary>
        /// Seeds a profile that has no achievement records with one entry per known achievement id.
        /// _profileData is assigned first, so later progress updates target this profile even when
        /// the method returns early because records already exist.
        /// </summary>
        public void UpdateProfileAchievementData(PlayerProfileData playerData)
        {
            _profileData = playerData;

            if (playerData.Achievements.Count > 0)
            {
                UnityEngine.Debug.LogWarning("ACHI DATA FOR: " + playerData.ProfileName + " IS ALREADY INITIALIZED");
                return;
            }

            UnityEngine.Debug.Log("Updating achievements for: " + playerData.ProfileName);

            PlayerProfileNS.Achievement achi;

            // Used for when a player profile has progress with no data for achievements
            foreach (string id in achievements.Keys)
            {
                achi = playerData.Achievements.FirstOrDefault(a => a.id == id);

                if (achi == null)
                {
                    playerData.UpdateAchievement(id, 0, false);
                }
                else
                {
                    playerData.UpdateAchievement(id, achi.progress, achi.completed);
                }
            }

            // Saves once after all records are seeded, not once per achievement.
            Singleton<PlayerProfile>.Instance.SaveProfile();
        }

        public static event AchievementEventHandler OnAchiUnlockedEv;
        /// <summary>
        /// Example: required Value 10, stored progress 8, progress argument 5. The stored progress
        /// becomes 13, is capped to 10, and completed is set; then the popup shows, the event fires
        /// and the profile is saved. It returns silently when the profile has no record for the id,
        /// when Value is negative, or when the record is already completed. An id missing from
        /// achievements throws, and the catch logs that as a warning.
        /// </summary>
        public void UpdateAchievementProgress(string achiID, int progress = 1, bool saveProfile = true)
        {
            try
            {
                var achievement = _profileData.Achievements.FirstOrDefault(a => a.id == achiID);

                if (achievement == null)
                {
                    return;
                }

                AchievementData ad = achievements[achiID];

                if (ad.Value < 0)
                {
                    return;
                }

                if (achievement.completed)
                {
                    return;
                }

                achievement.progress += progress;

                if (achievement.progress > ad.Value)
                {
                    achievement.progress = ad.Value;
                }

                if (achievement.progress >= ad.Value && achievement.completed == false)
                {
                    achievement.completed = true;
                    // Completing an achievement always saves, overriding a caller that passed
                    // false, so Validate's deferred calls still persist an unlock.
                    saveProfile = true;

                    // ACHIEVEMENTS POP
                    Singleton<PopupFrame>.Instance.Pop(achiID);
                    if(OnAchiUnlockedEv != null)
                    {
                        OnAchiUnlockedEv.Invoke(achiID, ad);
                    }
                }
                // When saveProfile is false and nothing completed, the new progress stays in
                // memory until a later SaveProfile.
                if (saveProfile)
                {
                    Singleton<PlayerProfile>.Instance.SaveProfile();
                }
            }
            catch(System.Exception e)
            {
                UnityEngine.Debug.LogWarning(e);
            }
        }

        /// <summary>
        /// Returns true when some trophy the profile does not own has a positive cost that the
        /// premium balance covers. For example, premium 50 and an unowned trophy costing 40 gives
        /// true. Trophies costing 0 or less never count.
        /// </summary>
        public bool GetTrohpyNotification()
        {
            foreach (var item in trophies)
            {
                if (_profileData.HasTrophy(item.Key)){ continue;}
                if (item.Value.Cost > 0 &&
                    item.Value.Cost <= _profileData.premium)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts achievements the profile has, skipping ids listed in Hints and always skipping
        /// "achi_unlock_CE". Validate runs first, so progress recounted from level data can
        /// complete achievements before they are counted.
        /// </summary>
        public int GetUnseenAchievementsCount()
        {
			int result = 0;
			Validate();

			foreach (string id in achievements.Keys) 
			{
				if (_profileData.Hints.Contains (id) || id == "achi_unlock_CE") {
					continue;
				}

				if (_profileData.HasAchievement (id)) {
					++result;
				}
			}

			return result;
		}

		/// <summary>
		/// Reconciles four aggregate achievements with the profile's level data, and only ever
		/// raises progress: a recount below the stored progress changes nothing. The profile must
		/// be a TMPlayerData holding all four records. Otherwise a null dereference lands in the
		/// catch, which logs an error and skips the remaining updates.
		/// </summary>
		void Validate()
		{
			try
			{
				TMPlayerData data = _profileData as TMPlayerData;
				bool saveProfileCache = false;

				int challengesCombinedProgress = data.Achievements.FirstOrDefault(a => a.id == "achi_challenges_complete").progress;
				int diamondsCombinedProgress = data.Achievements.FirstOrDefault(a => a.id == "achi_all_diamonds").progress;
				int starsCombinedProgress = data.Achievements.FirstOrDefault(a => a.id == "achi_all_stars").progress;
				int micesCombinedProgress = data.Achievements.FirstOrDefault(a => a.id == "achi_all_mice").progress;

				int challengesCompleteReal = 0;
				int diamondsRealValue = 0;
				int starsRealValue = 0;
				int micesRealValue = 0;

				foreach(PlayerProfileNS.Location l in data.Locations)
				{
					foreach(PlayerProfileNS.Level lvl in l.Levels)
					{
						if(lvl.diamond)
						{
							diamondsRealValue++;
						}
						// Only exactly three stars counts toward the stars total.
						if(lvl.stars == 3)
						{
							starsRealValue++;
						}
						if(lvl.mouse)
						{
							micesRealValue++;
						}
					}

					foreach(PlayerProfileNS.ChallengeLevel cLvl in l.ChallengeLevels)
					{
						if(cLvl.done)
						{
							// A completed challenge level adds to both the diamond total and the
							// challenge total.
							diamondsRealValue++;
							challengesCompleteReal++;
						}
					}
				}

				PlayerProfileNS.Achievement challengeAchi = data.Achievements.FirstOrDefault(a => a.id == "achi_challenges_complete");
				PlayerProfileNS.Achievement diamondAchi = data.Achievements.FirstOrDefault(a => a.id == "achi_all_diamonds");
				PlayerProfileNS.Achievement starAchi = data.Achievements.FirstOrDefault(a => a.id == "achi_all_stars");
				PlayerProfileNS.Achievement miceAchi = data.Achievements.FirstOrDefault(a => a.id == "achi_all_mice");

				if(!challengeAchi.completed)
				{
					// Example: 7 completed challenge levels with stored progress 5 gives diff 2,
					// which is added with the save deferred.
					int diff = challengesCompleteReal - challengeAchi.progress;
					if(diff > 0)
					{
						UpdateAchievementProgress(challengeAchi.id, diff, false);
						saveProfileCache = true;
					}
				}

				if(!diamondAchi.completed)
				{
					int diff = diamondsRealValue - diamondAchi.progress;
					if(diff > 0)
					{
						UpdateAchievementProgress(diamondAchi.id, diff, false);
						saveProfileCache = true;
					}
				}

				if(!starAchi.completed)
				{
					int diff = starsRealValue - starAchi.progress;
					if(diff > 0)
					{
						UpdateAchievementProgress(starAchi.id, diff, false);
						saveProfileCache = true;
					}
				}

				if(!miceAchi.completed)
				{
					int diff = micesRealValue - miceAchi.progress;
					if(diff > 0)
					{
						UpdateAchievementProgress(miceAchi.id, diff, false);
						saveProfileCache = true;
					}
				}

				// A single save covers any updates above that raised progress without completing
				// an achievement.
				if(saveProfileCache)
				{
					Singleton<PlayerProfile>.Instance.SaveProfile();
				}
			}
			catch
			{
				UnityEngine.Debug.LogError("AchievmentManager: Validation failed");
			}
		}

    #endregion
}
