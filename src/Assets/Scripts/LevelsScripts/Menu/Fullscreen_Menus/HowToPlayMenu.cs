/// <summary>
/// Inherits all behavior from ScrollingMenu and adds no members.
/// </summary>
public class HowToPlayMenu : ScrollingMenu
{
}
