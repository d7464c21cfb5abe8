/*
 * Tests read the balance sheet, difficulty values, timeline start times and the config file after
 * Boot. Sheet rows are looked up by id and columns by "#"-prefixed names. A missing id or column
 * reads as an empty string, and a missing sheet is null and logs a warning. One test switches the
 * current culture to fr-FR to check that times and numbers parse the same way, and restores the
 * old culture in finally.
 */
using System.Linq;
using StandIn;
using Xunit;

public class SheetTests : WorldTest
{
    [Fact]
    public void BalanceSheetReadsRowsByIdWithTheirInheritedValues()
    {
        Boot();
        BalanceSheet balance = BalanceSheet.Instance;
        Sheet.Row order = balance.actionSheet["actionOrder"], pay = balance.actionSheet["actionPay"];

        Assert.Equal("ActionSimple", pay["#type"]);
        // pay's duration is not compared to a literal; it must equal order's, so the value comes
        // from an inherited row.
        Assert.Equal(order["#duration"], pay["#duration"]);
        Assert.Equal("Customer", pay["#actor"]);
        Assert.Equal("coffee", order["#item"]);
        // An empty cell reads as string.Empty, not null.
        Assert.Equal(string.Empty, pay["#item"]);
        Assert.Equal("Meggie", balance.levelInfoData["1_1"].playableCharacter);
        // The "drinks" group draws either coffee or tea. A group holding only coffee always
        // returns coffee.
        Assert.Contains(balance.RandomGroupItem("drinks"), new[] { "coffee", "tea" });
        Assert.Equal("coffee", balance.RandomGroupItem("coffee"));
        AssertNoErrors();
    }

    [Fact]
    public void FilteredColumnsMissingKeysAndMissingSheetsReadBlank()
    {
        Boot();
        Sheet actions = BalanceSheet.Instance.actionSheet;

        // Only the columns listed in ActionData.filter are kept, in that order.
        Assert.Equal(ActionData.filter, actions.dt.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
        Assert.Equal(string.Empty, actions["actionMissing"]["#type"]);
        Assert.Equal(string.Empty, actions["actionOrder"]["#missing"]);
        // An unknown sheet name gives null and logs a warning that names the sheet.
        Assert.Null(BalanceSheet.Instance["MissingSheet"]);
        Assert.Contains(Loop.Log, l => l.StartsWith("Warning") && l.Contains("MissingSheet"));
    }

    [Fact]
    public void DifficultyValuesFollowTheProfileDifficultyAndSheetNumbersAndTimesReadAlikeInAnyCulture()
    {
        Boot();
        // A dedicated profile takes the difficulty changes and is deleted at the end of the test.
        PlayerProfile.Instance.CreateProfile("Di");
        PlayerProfile.Instance.SelectProfile("Di");

        PlayerProfile.Data.difficulty = 0;
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fr-FR"); // a comma-decimal system
        var table = new System.Data.DataTable();
        foreach (string column in new[] { "#id", "#start", "#action" }) table.Columns.Add(column);
        // "1:01.5" means 1 min + 1.5 s = 61.5 s, and it must parse to 61.5 even though fr-FR uses
        // a comma as the decimal separator.
        table.Rows.Add("TL_00", "1:01.5", "actionOrder");
        var timeline = new TMTimeline();
        try
        {
            timeline.Init(new Sheet(table), TMLevel.TimelineType.Gameplay); // its reader thread takes the same culture
            Assert.True(Loop.RunUntil(() => timeline.FinishedLoading));
            // Difficulty 0 gives a grace period multiplier of 1.5.
            Assert.Equal((1.5f, 61.5f, 60.5f), (DifficultyManager.Instance.GracePeriodMod, Utils.StringToTime("1:01.5"), timeline.JumpTo("TL_00")));
        }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        PlayerProfile.Data.difficulty = 2;
        // Difficulty 2 gives 4 starting hearts.
        Assert.Equal(4, DifficultyManager.Instance.StartingHearts);
        PlayerProfile.Instance.DeleteProfile("Di");
    }

    [Fact]
    public void ConfigFileReadsKeyValueLinesLowerCasingKeysAndSkippingComments()
    {
        // The key is given in upper case; this test only shows that the lookup succeeds and
        // returns "en-US".
        Assert.Equal("en-US", ConfigFile.Instance["LANG"]);
        // A comment line in the config file is not read as a key, so looking up its text returns
        // DEFUALT_VALUE, the same as a missing key.
        Assert.Equal(ConfigFile.DEFUALT_VALUE, ConfigFile.Instance["# game settings"]);
        Assert.Equal(ConfigFile.DEFUALT_VALUE, ConfigFile.Instance["missing"]);
    }
}
