/*
 * Shared base for the game's menus; a declined confirmation clears TMUIManager.exitState.
 */
using UnityEngine;

#region Types

public abstract class TMBaseMenu : BaseMenu
{
    public override void OnNoButton()
    {
        TMUIManager.Instance.exitState = false;
    }
}

#endregion
