/// <summary>
/// State used to set the usable as free to be allocated to a new action
/// </summary>
public class StateFed : UsableState{}
