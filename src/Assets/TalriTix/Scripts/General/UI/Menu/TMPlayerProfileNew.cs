/// <summary>
/// Extends new-profile setup to select the "LM" level-menu state and take the default level and
/// scene from the balance sheet config.
/// </summary>
public class TMPlayerProfileNew : PlayerProfileNew
{
    protected override void SetUpInitValues()
    {
        base.SetUpInitValues();

        TMUIManager.Instance.currentLMState = "LM";
        TMInitManager.currentLevel = Singleton<BalanceSheet>.Instance.configSheet["defaultLevel"]["#value"].ToString();
        TMInitManager.currentScene = Singleton<BalanceSheet>.Instance.configSheet["defaultScene"]["#value"].ToString();
    }
}
