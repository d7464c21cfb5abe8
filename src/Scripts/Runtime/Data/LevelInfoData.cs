/// <summary>
/// Immutable record of one level's settings, copied as raw strings from a sheet row by column name
/// when constructed.
/// </summary>
public class LevelInfoData
{
    public readonly string id;
    public readonly string scene;
    public readonly string unlockedBy;
    public readonly string enables;
    public readonly string score0;
    public readonly string score1;
    public readonly string score2;
    /// <summary>
    /// Fields ending in e and h hold the #score…easy and #score…hard columns; the fields without a
    /// suffix hold #score0 to #score2.
    /// </summary>
    public readonly string score0e;
    public readonly string score1e;
    public readonly string score2e;
    public readonly string score0h;
    public readonly string score1h;
    public readonly string score2h;
    public readonly string scenesToPlay;
    public readonly string playableCharacter;
    public readonly string currency;
    public readonly string introMusic;
    public readonly string outroMusic;

    public LevelInfoData(Sheet.Row row)
    {
        this.id = row["#id"];
        this.scene = row["#scene"];
        // Column names are written as the sheet headers, so several differ in case from their
        // field names, for example #unlockedby and #playablecharacter.
        this.unlockedBy = row["#unlockedby"];
        this.enables = row["#enables"];
        this.score0 = row["#score0"];
        this.score1 = row["#score1"];
        this.score2 = row["#score2"];
        this.score0e = row["#score0easy"];
        this.score1e = row["#score1easy"];
        this.score2e = row["#score2easy"];
        this.score0h = row["#score0hard"];
        this.score1h = row["#score1hard"];
        this.score2h = row["#score2hard"];
        this.scenesToPlay = row["#scenesToPlay"];
        this.playableCharacter = row["#playablecharacter"];
        this.currency = row["#currency"];
        this.introMusic = row["#introMusic"];
        this.outroMusic = row["#outroMusic"];
    }
}
