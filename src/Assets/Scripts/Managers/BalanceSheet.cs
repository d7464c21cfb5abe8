/*
 * Loads the balance tables through the base sheet manager, keeps a reference to each named sheet
 * and builds lookups from some of them. Init must run before the fields are used: it registers
 * filters for Action and Character, fetches the sheets, then fills compounds, groupItems and
 * levelInfoData. RandomGroupItem and RandomGroupCharacter pick a random entry from space-separated
 * lists in the group sheets, returning the input unchanged when the group or its list is missing
 * or empty.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class BalanceSheet : BaseSheetManager<BalanceSheet>
{
    public HashSet<string> compounds = new HashSet<string>();
    public Sheet actionSheet;
    public Sheet characterSheet;
    public Sheet compoundSheet;
    public Sheet groupItemSheet;
    public Sheet groupCharacterSheet;
    public Sheet usableStateSheet;
    public Sheet scoreBonusSheet;
    public Sheet sideObjectiveSheet;
    public Sheet upgradeSheet;
    public Sheet sceneSheet;
    public Sheet configSheet;
    public Dictionary<string, string> groupItems = new Dictionary<string, string>();
    public Dictionary<string, LevelInfoData> levelInfoData = new Dictionary<string, LevelInfoData>();

    public override void Init()
    {
        base.Init();

        // Filters are stored under the same names the indexer is then called with.
        filters["Action"] = ActionData.filter;
        filters["Character"] = CharacterData.filter;

        actionSheet = this["Action"];
        characterSheet = this["Character"];
        compoundSheet = this["Compound"];
        groupItemSheet = this["GroupItem"];
        groupCharacterSheet = this["GroupCharacter"];
        usableStateSheet = this["UsableState"];
        scoreBonusSheet = this["ScoreBonus"];
        sideObjectiveSheet = this["SideObjective"];
        upgradeSheet = this["Upgrade"];
        sceneSheet = this["Scene"];
        configSheet = this["Config"];

        // Each compound key is split on underscores, so a key "a_b" adds both "a" and "b".
        foreach (string key in compoundSheet.Keys)
        {
            foreach (string k in key.Split(new char[] { '_' }))
            {
                compounds.Add(k);
            }
        }

        foreach (string key in groupItemSheet.Keys)
        {
            if (!groupItems.ContainsKey(key))
            {
                groupItems.Add(key, groupItemSheet[key]["#items"].ToString());
            }
        }
        
        foreach (string keyLevel in sceneSheet.Keys)
        {
            if (!levelInfoData.ContainsKey(keyLevel))
            {
                levelInfoData.Add(keyLevel, new LevelInfoData(sceneSheet[keyLevel]));
            }
        }
    }

    public string RandomGroupItem(string text)
    {
        Sheet.Row itemGroup = groupItemSheet[text];
        if (itemGroup == null) return text;

        string itemRow = itemGroup["#items"];

        if (itemRow == null || itemRow == string.Empty) return text;

        string[] items = itemRow.Split(new char[] { ' ' });
        // Integer Random.Range excludes its maximum, so any index from 0 to Length-1 can be
        // picked.
        return items[UnityEngine.Random.Range(0, items.Length)];
    }

    public string RandomGroupCharacter(string text)
    {
        Sheet.Row characterGroup = groupCharacterSheet[text];
        if (characterGroup == null) return text;

        string characterRow = characterGroup["#characters"];

        if (characterRow == null || characterRow == string.Empty) return text;

        string[] characters = characterRow.Split(new char[] { ' ' });

        string res = string.Empty;
        // An entry "name%group" yields "name" plus the part before the first underscore of the
        // text returned for "group"; without '%' there is no parts[1], and the empty catch leaves
        // just "name".
        string[] parts = characters[UnityEngine.Random.Range(0, characters.Length)].Split('%');
        res += parts[0];
        try
        {
            res += Singleton<TMLevel>.Instance.RandomGroupItem(parts[1]).Split('_')[0];
        }
        catch
        {
        }

        return res;
    }
}
