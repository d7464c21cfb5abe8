/*
 * Loads settings from config.ini in the streaming assets folder and serves them through a
 * case-insensitive indexer. Init must run first to fill the dictionary; unknown keys read as
 * DEFUALT_VALUE.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ConfigFile : Singleton<ConfigFile>
{
    #region const
    public const string DEFUALT_VALUE = "default";
    #endregion
    #region Config
    private const string FILE_NAME = "config.ini";
    private static string PATH = string.Empty;

    private Dictionary<string, string> _config = new Dictionary<string, string>();
    #endregion


    #region Property
    public string this[string value]
    {
        get
        {
            // Init stores keys lowercased, so "Speed" and "SPEED" find the same entry.
            string key = value.ToLower();
            if (_config.ContainsKey(key))
            {
                return _config[key];
            }
            else
            {
            return DEFUALT_VALUE;
            }
        }
    }
    #endregion

    public override void Init()
    {
        PATH = Application.streamingAssetsPath + '/';
        string path = PATH + FILE_NAME;

        WWW stream = new WWW(path);
        // Spins until the read finishes, blocking the calling thread.
        while (!stream.isDone) {}
        if (!string.IsNullOrEmpty(stream.error))
        {
            Debug.LogError(stream.error);
            // On a read error the dictionary stays empty and base.Init is skipped.
            return;
        }
        string content = stream.text;
        string[] splits = content.Split(new char[]{'\r','\n'},StringSplitOptions.RemoveEmptyEntries);
        foreach (string s in splits)
        {
            if (s.StartsWith("#") || s.Length == 0)
            {
                continue;
            }
            //去除本行注释
           string[] sub_split = s.Split('#')[0].Split(':');
           if (sub_split.Length == 1)
           {
               _config[sub_split[0].Trim().ToLower()] = DEFUALT_VALUE;
           }
           else
           {
               // Only the piece between the first and second colon is kept, so "a: b:c" stores
               // "b".
               _config[sub_split[0].Trim().ToLower()] = sub_split[1].Trim();
           }
        }
        base.Init();
    }
}
