/*
 * Developer console that turns typed text into a normalized command and runs the matching DevUtils
 * call. OnTextUpdate must run on each edit so _command stays current. ConfirmCommand then
 * dispatches on the exact normalized string and always clears the input field, so an unrecognized
 * command is simply dropped. LogHelp prints the command list to the console.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CommandLine : MonoBehaviour
{
    public InputField inputField;
    /// <summary>
    /// Normalized copy of the input text; it is null until OnTextUpdate first runs, and then
    /// ConfirmCommand matches no case.
    /// </summary>
    private string _command;

    public void ConfirmCommand()
    {
        switch (this._command)
        {
            case "time_scale_1":
                Singleton<DevUtils>.Instance.ChangeTimeScale(false, 10f, true);
                break;
            case "time_scale_5":
                Singleton<DevUtils>.Instance.ChangeTimeScale(true, 5f, true);
                break;
            case "time_scale_10":
                Singleton<DevUtils>.Instance.ChangeTimeScale(true, 10f, true);
                break;
            case "cheats":
                Singleton<DevUtils>.Instance.SwitchCheats(true);
                break;
            // Fixed amounts per command: 500 points, 500 money and 10 diamonds.
            case "add_points":
                Singleton<DevUtils>.Instance.AddPoints(500, true);
                break;
            case "add_money":
                Singleton<DevUtils>.Instance.AddMoney(true, 500, true);
                break;
            case "add_diamonds":
                Singleton<DevUtils>.Instance.AddDiamonds(10, true);
                break;
            case "unlock_levels":
                Singleton<DevUtils>.Instance.UnlockLevels(true);
                break;
            case "delete_profiles":
                Singleton<DevUtils>.Instance.DeleteAllProfiles(true);
                break;
            case "achi_log":
                Singleton<DevUtils>.Instance.ShowAchievementsLog(true);
                break;
            case "init_achi_data":
                Singleton<DevUtils>.Instance.InitAchiData(true);
                break;
            case "finish_level":
                Singleton<DevUtils>.Instance.FinishCurrentLevel(1, true);
                break;
            case "apply_vaccine":
                Debug.LogError("YOU ARE AUTISTIC NOW");
                break;
            case "?":
                this.LogHelp();
                break;
            case "help":
                this.LogHelp();
                break;
        }
        this.inputField.text = string.Empty;
    }

    public void OnTextUpdate()
    {
        this._command = this.inputField.text;
        this._command = this._command.TrimEnd();
        this._command = this._command.TrimStart();
        this._command = this._command.ToLower();
        // Example: "  Add Money " is trimmed, lowercased and has its space replaced to give
        // "add_money"; typing the underscore directly gives the same result.
        this._command = this._command.Replace(' ', '_');
    }

    private void LogHelp()
    {
        // Entries use spaces the way a user types them; OnTextUpdate's normalization turns, for
        // example, Time Scale 5 into time_scale_5.
        string text = string.Empty
            + "Use SPACE or '_' to separate words. Non Case sensitive. "
            + "\n   Refresh - Refresh stats"
            + "\n   Time Scale 1 - Set Timescale to 1"
            + "\n   Time Scale 5 - Set Timescale to 5"
            + "\n   Time Scale 10 - Set Timescale to 10"
            + "\n   Cheats - Switch Cheats"
            + "\n   Add Points - Add 500 points"
            + "\n   Add Money - Add 500 coins"
            + "\n   Add Diamonds - Add 10 diamonds"
            + "\n   Unlock Levels - Unlock all levels"
            + "\n   Delete Profiles - Delete all profiles"
            + "\n   Achi Log - Print achievement log"
            + "\n   Finish level - Finish current level"
            + "\n   Help or ? - Show commands list";
        Debug.LogError("==========> COMMAND LIST <==========" + text);
    }
}
