/// <summary>
/// Holds one character type's settings from a sheet row as raw strings, read by column name or,
/// when filtered, by position in filter order, and keeps the whole row in cfg.
/// </summary>
public class CharacterData
{
    public string id;
    public string type;
    public string skin;
    public string walkSpeed;
    public string storySpeed;
    public string startingHearts;
    public string tip;
    public string prefers;
    /// <summary>
    /// The full row; it is the only way this object reaches the filter columns after #prefers, such
    /// as #gracePeriod and #brawlHearts.
    /// </summary>
    public Sheet.Row cfg;

    public CharacterData()
    {
    }

    public CharacterData(Sheet.Row row, bool filtered = false)
    {
        if (filtered)
        {
            // Indices 0 to 7 follow the first eight filter entries, #id through #prefers.
            this.id = row[0];
            this.type = row[1];
            this.skin = row[2];
            this.walkSpeed = row[3];
            this.storySpeed = row[4];
            this.startingHearts = row[5];
            this.tip = row[6];
            this.prefers = row[7];
            this.cfg = row;
        }
        else
        {
            this.id = row["#id"];
            this.type = row["#type"];
            this.skin = row["#skin"];
            this.walkSpeed = row["#walkSpeed"];
            this.storySpeed = row["#storySpeed"];
            this.startingHearts = row["#startingHearts"];
            this.tip = row["#tip"];
            this.prefers = row["#prefers"];
            this.cfg = row;
        }
    }

    public static string[] filter = new string[]
    {
        "#id",
        "#type",
        "#skin",
        "#walkSpeed",
        "#storySpeed",
        "#startingHearts",
        "#tip",
        "#prefers",
        "#mul_actionThinkAbout",
        "#mul_actionOrderCash",
        "#mul_actionOrder",
        "#mul_actionEat",
        "#actionPay",
        "#mul_actionPay",
        "#mul_ActionRequireItem",
        "#mul_actionThinkAboutSit",
        "#mul_actionDirector",
        "#gracePeriod",
        "#brawlHearts"
    };
}
