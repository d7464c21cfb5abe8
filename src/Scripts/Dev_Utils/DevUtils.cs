using UnityEngine;
using System.Collections.Generic;
using PlayerProfileNS;

public class DevUtils : Singleton<DevUtils>
{
    // These cheats are to be avaliable only during DEV mode (but it's also handy during play testing).
    private bool _islevelLoaded = false;											// Is there any level being played currently?
    public  bool cheatsOn = false;												// From the general game menu.
    private bool _debugModeActive = false;										// From the cheat I'm implementing in GUI menu.
		
    public bool LevelLoaded
    {
        get {return _islevelLoaded;}
        set {_islevelLoaded = value;}
    }

    public void ChangeTimeScale(bool state, float multiplier = 10.0f, bool showInGameLog = true)				// timescale to 10x
    {
        _timeScaleAltered = state;
        if (_timeScaleAltered)
            Time.timeScale = multiplier;
        else
            Time.timeScale = 1.0f;
    }

    public void SwitchCheats(bool showInGameLog = true)														// Turn cheats on/off
    {
        if (cheatsOn)
        {
            cheatsOn = false;
        }
        else
        {
            cheatsOn = true;
        }
    }

    public void DeleteAllProfiles(bool showInGameLog = true)													// Just deletes any save data.
    {
        PlayerPrefs.DeleteAll();
    }

    public void AddMoney(bool saveProfile = true, int moneyAmount = 500, bool showInGameLog = true)				// Just gives FREE money.
    {
        PlayerProfile.Data.money += moneyAmount;
        if (saveProfile)
            Singleton<PlayerProfile>.Instance.SaveProfile();
    }

    public void AddPoints(int pointsAdded = 500, bool showInGameLog = true)										// Adds an amount of points.
    {
        if (_islevelLoaded)
        {
            Singleton<TMLevel>.Instance.Score += pointsAdded;
        }
    }

    public void AddDiamonds(int diamondsAdded = 10, bool showInGameLog = true)									// Gives DIAMONDS.
    {
        PlayerProfile.Data.premium += diamondsAdded;
        Singleton<PlayerProfile>.Instance.SaveProfile();
    }

    public void UnlockLevels(bool showInGameLog = true)															// Unlocks every available level.
    {

        int world = 1;																								// All except bonus
        while (world < 6)
        {
            int level = 1;
            while (level <= 10)
            {
                ((TMPlayerData) PlayerProfile.Data)[world][level].stars = 1;
                level++;
            }
            world++;
        }

        int bonus1 = 1;																								// Bonus
        while (bonus1 < 10)
        {
            ((TMPlayerData) PlayerProfile.Data)[6][bonus1].stars = 1;
            bonus1++;
        }
        int bonus2 = 1;
        while (bonus2 < 12)
        {
            ((TMPlayerData) PlayerProfile.Data)[7][bonus2].stars = 1;
            bonus2++;
        }
        Singleton<PlayerProfile>.Instance.SaveProfile();
    }

    public void InitAchiData(bool showInGameLog = true)															// Initializes achievement data for all achievements.
    {
        Singleton<AchievementManager>.Instance.UpdateProfileAchievementData((TMPlayerData) PlayerProfile.Data);
        Singleton<PlayerProfile>.Instance.SaveProfile();
    }

    public void FinishCurrentLevel(int stars = 1, bool showInGameLog = true)										// Just finishes the current level with given stars.
    {
        if (_islevelLoaded)
        {
            if (stars > 0)
            {
                Singleton<TMLevel>.Instance.Score = (int) Singleton<TMLevel>.Instance.GetScoreRange(stars -1) + 50;
                Singleton<TMLevel>.Instance.isMouseCollected = true;
                Singleton<TMLevel>.Instance.sideObjective.sideObjectiveInfo.sideObjectiveCompleted = true;
            } else {
                Singleton<TMLevel>.Instance.Score = (int) Singleton<TMLevel>.Instance.GetScoreRange(0) - 50;
                Singleton<TMLevel>.Instance.isMouseCollected = false;
                Singleton<TMLevel>.Instance.sideObjective.sideObjectiveInfo.sideObjectiveCompleted = false;
            }
            TMPlayerData TMPlayerProfile = (TMPlayerData) PlayerProfile.Data;
            TMPlayerProfile.wasLastLevelAnimated = false;
            TMPlayerProfile.lastLevel = Singleton<TMLevel>.Instance.sceneNo + "_" +Singleton<TMLevel>.Instance.levelNo;
            TMUIManager.Instance.GetMenu<LevelComplete>().ProcessProfileData();
            Singleton<PlayerProfile>.Instance.SaveProfile();
            TMUIManager.Instance.ChangeFSMState("OnComplete");
        }
    }

    public void ShowAchievementsLog(bool showInGameLog = true)													// Logs the achievement data to console.
    {
        List<Achievement> achievementList =  ((TMPlayerData) PlayerProfile.Data).Achievements;
        int counter = 0;
   		string line = string.Empty;
		foreach (Achievement achi in achievementList)
        {
            counter++;
            line += counter + ": " + achi.id + " [" + achi.progress + "/" + Singleton<AchievementManager>.Instance.achievements[achi.id.ToString()].Value + "] " + achi.completed + "\n";
        }
        Debug.Log(line);
    }

    public void ShowAchievementLog(string id, string logName, bool showInGameLog = true)						// Just shows current achievement progress.
    {
        List<Achievement> achievementList = ((TMPlayerData) PlayerProfile.Data).Achievements;
   		string line = string.Empty;
		foreach (Achievement achi in achievementList)
        {
            if (achi.id == id)
            {
                line += "ACHI: " + achi.id + "(" + achi.progress + ")" + achi.completed + "\n";
            }
        }
    }

    //##################################################################################################################################################
    //################################################################ Debug user input ################################################################
    //##################################################################################################################################################
    private void Update()
    {
        if (inputCooldown > 0)																						// Cooldown provides protection from spamming.
        {
            inputCooldown -= Time.deltaTime;
        } else if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.RightShift))						// Turns debug cheats mode on and off.
        {
            _debugModeActive = !_debugModeActive;
            inputCooldown = 2.0f;
        }

        if (_debugModeActive || TMStatics.debug == true)
        {
            if (Input.GetKeyDown(KeyCode.F4))																		// Toggles time scale on and off.
                ChangeTimeScale(!_timeScaleAltered, 10.0f, false);
            if (Input.GetKeyDown(KeyCode.F6))																		// Just finishes the current level with given stars.
                FinishCurrentLevel(0, false);
            if (Input.GetKeyDown(KeyCode.F7))																		// Adds an amount of points.
                AddPoints(500, false);
            if (Input.GetKeyDown(KeyCode.F8))																		// Just gives FREE money.
                AddMoney(true, 500, false);
            if (Input.GetKeyDown(KeyCode.F9))																		// Gives DIAMONDS.
                AddDiamonds(10, false);
            if (Input.GetKeyDown(KeyCode.F10))																		// Displays shop hint first time you open shop
                ((TMPlayerData) PlayerProfile.Data).Hints.Add("Tutorial_Shop");
            if (Input.GetKeyDown(KeyCode.F11))																		// Unlocks every available level.
                UnlockLevels(false);
            if (Input.GetKeyDown(KeyCode.F12))																		// Just deletes any save data.
                DeleteAllProfiles(false);
            if (Input.GetKeyDown(KeyCode.Q))																		// Just finishes the current level with one star.
                FinishCurrentLevel(1, false);
            if (Input.GetKeyDown(KeyCode.W))																		// Just finishes the current level with two star.
                FinishCurrentLevel(2, false);
            if (Input.GetKeyDown(KeyCode.E))																		// Just finishes the current level with three star.
                FinishCurrentLevel(3, false);
        }
    }
    private bool _timeScaleAltered = false;
    private float inputCooldown = 0.0f;
}
