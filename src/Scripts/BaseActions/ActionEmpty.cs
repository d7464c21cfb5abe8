using System;

/// <summary>
/// Empty action
/// </summary>
public class ActionEmpty : Action
{

}
