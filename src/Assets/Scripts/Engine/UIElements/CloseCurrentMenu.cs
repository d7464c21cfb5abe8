/// <summary>
/// Calls OnExitButton on the UI manager's current menu, except when that menu is a PauseMenu not
/// opened from the level menu.
/// </summary>
public class CloseCurrentMenu : UnityEngine.MonoBehaviour 
{
    public void Execute() 
    {
        var pauseMenu = Singleton<BaseUIManager>.Instance.CurrentMenu as PauseMenu;
        if (pauseMenu && !PauseMenu.fromLevelMenu) 
        {
            return;
        }
        Singleton<BaseUIManager>.Instance.CurrentMenu.OnExitButton();
    }
}
