/*
 * Shows a command's name and output in two UI texts, writes the output to the console as an error
 * entry, and activates its own object if it was hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class CommandLog : MonoBehaviour
{
    public Text textHeader;
    public Text textLog;

    public void LogCommand(string commandName, string log)
    {
        this.textHeader.text = commandName;
        this.textLog.text = log;
        Debug.LogError(log);
        if (!base.gameObject.activeSelf)
        {
            base.gameObject.SetActive(true);
        }
    }
}
