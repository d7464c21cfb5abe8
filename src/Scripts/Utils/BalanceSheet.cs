using UnityEngine;

// This component allows us to load the item sheet of the current scene from anywhere in our game
public class ItemSheet : BaseSheetManager<ItemSheet>
{
    public Sheet itemSheet;
    public void LoadCurrentLevelItemSheet()
    {
        itemSheet = this[TMInitManager.currentScene];
    }
}
