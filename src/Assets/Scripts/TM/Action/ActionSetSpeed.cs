/// <summary>
/// Copies the action's item value into both the walk and story speeds of the attached character,
/// then finishes through the base OnComplete.
/// </summary>
public class ActionSetSpeed : Action
{

    public override void OnComplete()
    {
        GetComponent<Character>().characterData.walkSpeed = aData.item;
        GetComponent<Character>().characterData.storySpeed = aData.item;
        base.OnComplete();
    }
}
