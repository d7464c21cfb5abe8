/*
 * Holds an achievement name prefix and a static on/off flag, both shared globally.
 */
using UnityEngine;

public class CEManager 
{
    public const string ACHIEVEMENT_PREFIX = "CE_";
    public static bool inCEContent = false;
}
