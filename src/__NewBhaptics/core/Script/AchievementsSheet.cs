/*
 * Takes the "Achievements" and "Trophies" sheets from the base sheet manager and records their
 * keys as id lists. AchievementManager.Initialize iterates those lists to build its dictionaries.
 */
using System.Collections.Generic;

/// <summary>
/// Reads the achievements and trophies sheets
/// </summary>
public class AchievementsSheet : BaseSheetManager<AchievementsSheet>
{
    public Sheet achievements;
    public Sheet trophies;

    public List<string> achiIdList = new List<string>();
    public List<string> trophyIdList = new List<string>();

    public void Initialize()
    {
        achiIdList.Clear();

        achievements = this["Achievements"];
        trophies = this["Trophies"];

        // List order follows the sheet's key enumeration order.
        foreach (string id in achievements.Keys)
        {
            achiIdList.Add(id);
        }

        foreach (string id in trophies.Keys)
        {
            trophyIdList.Add(id);
        }
    }
}
