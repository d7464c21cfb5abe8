/// <summary>
/// Behaves exactly as ActionSimple; only the type name differs.
/// </summary>
public class ActionRequireAction : ActionSimple
{
}
