/*
 * Trophy definition with read-only id, title, description and cost. It is built from a sheet row
 * using the columns "#id", "#title", "#description" and "#costCE", or copied from another
 * TrophyData.
 */
using UnityEngine;

public class TrophyData
{
    string _id;
    string _title;
    string _description;
    int _cost;

    public string ID
    {
        get { return _id; }
        private set { _id = value; }
    }

    public string Title
    {
        get { return _title; }
        private set { _title = value; }
    }

    public string Descritpion
    {
        get { return _description; }
        private set { _description = value; }
    }

    public int Cost
    {
        get { return _cost; }
        private set { _cost = value; }
    }

    public TrophyData() {}

    public TrophyData(Sheet.Row row, bool filtered = false)
    {
        _id = row["#id"];
        _title = row["#title"];
        _description = row["#description"];
        // Cost is parsed with Utils.ToInt; TrophyObject hides trophies whose cost is not above 0.
        _cost = Utils.ToInt(row["#costCE"]);
    }

    public TrophyData(TrophyData td)
    {
        _id = td.ID;
        _title = td.Title;
        _description = td.Descritpion;
        _cost = td.Cost;
    }
}
