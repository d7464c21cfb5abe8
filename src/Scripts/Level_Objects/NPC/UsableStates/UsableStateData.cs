/// <summary>
/// Usable states data wrapper
/// </summary>
public class UsableStateData
{
    /// <summary>
    /// All fields are raw strings taken from the sheet row, and they are set only in the
    /// constructor.
    /// </summary>
    public readonly string id;
    public readonly string inherits;
    public readonly string type;
    public readonly string onClickAction;
    public readonly string item;
    public readonly string target;
    public readonly string duration;

    /// <summary>
    /// When filtered is true, the row is read by position in the same order as filter, with id at 0
    /// through duration at 6; otherwise each field is looked up by its "#"-prefixed column name.
    /// </summary>
    public UsableStateData(Sheet.Row row, bool filtered = false)
    {
        if (filtered)
        {
            id = row[0];
            inherits = row[1];
            type = row[2];
            onClickAction = row[3];
            item = row[4];
            target = row[5];
            duration = row[6];
        }
        else
        {
            id = row["#id"];
            inherits = row["#inherits"];
            type = row["#type"];
            onClickAction = row["#onClickAction"];
            item = row["#item"];
            target = row["#target"];
            duration = row["#duration"];
        }
    }

    public UsableStateData()
    {
    }

    /// <summary>
    /// Column names in the order the filtered constructor reads them by index.
    /// </summary>
    public static string[] filter = {
        "#id",
        "#inherits",
        "#type",
        "#onClickAction",
        "#item",
        "#target",
        "#duration"
    };
}
