/*
 * Shows the contents of version.txt from streaming assets in a UI label; GenerateVersionNo writes
 * the current time to that same file.
 */
using UnityEngine;
using System.Collections;
using System.IO;

using UnityEngine.UI;
using System;

public class VersionNo:MonoBehaviour {
    public static string PATH = string.Empty;
    [SerializeField] private Text _text;

    // Use this for initialization
    IEnumerator Start () {
        PATH = "file:///" + Application.streamingAssetsPath + "/version.txt";

        WWW www = new WWW (PATH);
        yield return www;
        _text.text = "Version: " + www.text;
    }

    public static void GenerateVersionNo() {
        PATH = "file:///" + Application.streamingAssetsPath + "/version.txt";
        File.WriteAllText(PATH.Substring(8), DateTime.Now.ToString("u"));
    }
}
