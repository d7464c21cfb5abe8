/// <summary>
/// Base manager for databases that need to be initialized before us.
/// </summary>
public class BaseInitManager<T> : BaseSheetManager<T> where T : BaseInitManager<T>
{
	
}
