/*
 * Holds tuning values for each difficulty, read from the "Difficulty" balance sheet, and serves
 * the one matching the player's saved difficulty. Init fills four three-slot arrays (slot 0 Easy,
 * 1 Medium, 2 Hard). Each property indexes its array with the profile's difficulty on every read,
 * so a change in the profile shows at once. Reads before Init return the array default of zero.
 */
using UnityEngine;

public class DifficultyManager : Singleton<DifficultyManager>
{
    int[] _startingHearts = new int[3];
    float[] _satisfactionDropSpeed = new float[3];
	float[] _gracePeriodMod = new float[3];
	float[] _levelTempo = new float[3];

    public int StartingHearts
    {
        get
        {
            // A difficulty outside 0..2 throws IndexOutOfRangeException here and in the three
            // getters below.
            return _startingHearts[((TMPlayerData)PlayerProfile.Data).difficulty];
        }
    }

    public float SatisfactionDropSpeed
    {
        get
        {
            return _satisfactionDropSpeed[((TMPlayerData)PlayerProfile.Data).difficulty];
        }
    }
	
	public float GracePeriodMod
	{
		get
		{
			return _gracePeriodMod[((TMPlayerData)PlayerProfile.Data).difficulty];
		}
	}
	
	public float LevelTempo
	{
		get
		{
			return _levelTempo[((TMPlayerData)PlayerProfile.Data).difficulty];
		}
	}
	
	public override void Init()
    {
        base.Init();

        // Values are looked up by their '#'-prefixed column names in the Easy, Medium and Hard
        // rows.
        Sheet sheet = BalanceSheet.Instance["Difficulty"];

        _startingHearts[0] = Utils.ToInt(sheet["Easy"]["#startingHearts"]);
        _startingHearts[1] = Utils.ToInt(sheet["Medium"]["#startingHearts"]);
        _startingHearts[2] = Utils.ToInt(sheet["Hard"]["#startingHearts"]);

        _satisfactionDropSpeed[0] = Utils.ToFloat(sheet["Easy"]["#satisfactionDrop"]);
        _satisfactionDropSpeed[1] = Utils.ToFloat(sheet["Medium"]["#satisfactionDrop"]);
        _satisfactionDropSpeed[2] = Utils.ToFloat(sheet["Hard"]["#satisfactionDrop"]);

        _gracePeriodMod[0] = Utils.ToFloat(sheet["Easy"]["#gracePeriodMod"]);
        _gracePeriodMod[1] = Utils.ToFloat(sheet["Medium"]["#gracePeriodMod"]);
        _gracePeriodMod[2] = Utils.ToFloat(sheet["Hard"]["#gracePeriodMod"]);

        _levelTempo[0] = Utils.ToFloat(sheet["Easy"]["#levelTempo"]);
        _levelTempo[1] = Utils.ToFloat(sheet["Medium"]["#levelTempo"]);
        _levelTempo[2] = Utils.ToFloat(sheet["Hard"]["#levelTempo"]);
    }
}
