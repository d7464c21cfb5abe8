/// <summary>
/// Holds one achievement's id, title, description and integer value, either read from a sheet row's
/// #id, #title, #description and #valueCE columns (the value goes through Utils.ToInt) or copied
/// field by field from another instance.
/// </summary>
public class AchievementData
{
    private string _id;
    private string _title;
    private string _description;
    private int _value;

    public AchievementData(){}

    public AchievementData(Sheet.Row row, bool filtered = false)
    {
        _id = row["#id"];
        _title = row["#title"];
        _description = row["#description"];
        _value = Utils.ToInt(row["#valueCE"]);
    }

    public AchievementData(AchievementData ad)
    {
        _id = ad.ID;
        _title = ad.Title;
        _description = ad.Descritpion;
        _value = ad.Value;
    }

    public string ID { get { return _id; } private set { _id = value; } }
    public string Title { get { return _title; } private set { _title = value; } }
    public string Descritpion { get { return _description; } private set { _description = value; } }
    public int Value { get { return _value; } private set { _value = value; } }
}
