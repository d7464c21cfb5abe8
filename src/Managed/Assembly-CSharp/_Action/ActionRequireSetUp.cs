/// <summary>
/// A subclass of ActionSimple that declares no members of its own, so it behaves exactly as
/// ActionSimple.
/// </summary>
public class ActionRequireSetUp : ActionSimple
{
}
