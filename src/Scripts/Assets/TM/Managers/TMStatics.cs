/*
 * Static fields shared game-wide: debug and editor flags, location object, scene name.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public static class TMStatics
{
    public static bool debug;

    public static bool editorMode;

    public static GameObject location;

    public static string scene = string.Empty;


}
