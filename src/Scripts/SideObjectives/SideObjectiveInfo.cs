/*
 * Serializable record of one side objective's settings and live state; the objective classes read
 * action, param, sheetParam, time and timesToService, and write counter and
 * sideObjectiveCompleted.
 */
using UnityEngine;

[System.Serializable]
public class SideObjectiveInfo  {	
    public string objective;
    public  string param;
    public string sheetParam;
    public string action;
    public string item;
    public int timesToService;
    public float time = 0;
    public string text;
    public string iconPath;
    public string eventName;
    public string enabledObjects;
    public int reward;
    public int counter;
    public bool sideObjectiveCompleted;
	
}
