/*
 * Serializable record of one action definition read from a sheet row, with every field kept as the
 * raw string. A row is read by header name or, when filtered, by position, where position i holds
 * the column named filter[i]. A copy constructor duplicates another record field by field.
 */
using System;

[Serializable]
public class ActionData
{
    public string id;
    public string start;
    public string inherits;
    public string type;
    public string actor;
    public string item;
    public string target;
    public string duration;
    public string emot;
    public string img;
    public string text;
    public string usessatisfaction;
    public string persistent;
    public string offset;

    public ActionData(Sheet.Row row, bool filtered = false)
    {
        // Positional reads need the row's columns in exactly the filter order: index 0 is #id and
        // index 12 is #offset.
        if (filtered)
        {
            this.id = row[0];
            this.inherits = row[1];
            this.type = row[2];
            this.actor = row[3];
            this.item = row[4];
            this.target = row[5];
            this.duration = row[6];
            this.emot = row[7];
            this.img = row[8];
            this.text = row[9];
            this.usessatisfaction = row[10];
            this.persistent = row[11];
            this.offset = row[12];
        }
        else
        {
            this.id = row["#id"];
            this.inherits = row["#inherits"];
            this.type = row["#type"];
            this.actor = row["#actor"];
            this.item = row["#item"];
            this.target = row["#target"];
            this.duration = row["#duration"];
            this.emot = row["#emot"];
            this.img = row["#img"];
            this.text = row["#text"];
            this.usessatisfaction = row["#usessatisfaction"];
            this.persistent = row["#persistent"];
            this.offset = row["#offset"];
        }
    }

    public ActionData()
    {
    }

    /// <summary>
    /// Copying the references is enough because every field is an immutable string; changing the
    /// new record later does not affect a.
    /// </summary>
    public ActionData(ActionData a)
    {
        this.id = a.id;
        this.inherits = a.inherits;
        this.type = a.type;
        this.actor = a.actor;
        this.item = a.item;
        this.target = a.target;
        this.duration = a.duration;
        this.emot = a.emot;
        this.img = a.img;
        this.text = a.text;
        this.usessatisfaction = a.usessatisfaction;
        this.persistent = a.persistent;
        this.offset = a.offset;
    }


    /// <summary>
    /// Column order for filtered rows; reordering this array without also changing the indexed
    /// reads above would assign the wrong values to fields.
    /// </summary>
    public static string[] filter = new string[]
    {
        "#id",
        "#inherits",
        "#type",
        "#actor",
        "#item",
        "#target",
        "#duration",
        "#emot",
        "#img",
        "#text",
        "#usessatisfaction",
        "#persistent",
        "#offset"
    };
}
