using System.Collections.Generic;

public class TMOrder : UnityEngine.MonoBehaviour
{
    private List<string> _original;
    private List<string> _items = new List<string>();

    /// <summary>
    /// Original + removed and other items
    /// </summary>
    public List<string> Items { get { return _items; } }

    /// <summary>
    /// Eg. for list of customers and their expectations (orders) or orders and their response gifts
    /// </summary>
    public List<string> Original { get { return _original; } }

    public bool TryRemoveItem(string item)
    {
       return _items.Remove(item);
    }

    /// <summary>
    /// Used for minigames with a counter of pending orders
    /// </summary>
    public bool IsEmpty
    {
        get { return (_items.Count == 0); }
    }

    /// <summary>
    /// Used for minigames with counter of completed orders
    /// </summary>
    public int Count
    {
        get { return _items.Count; }
    }

    public TMOrder Init(List<string> startingItems)
    {
        _items = startingItems;
        _original = new List<string>(startingItems);

        return this;
    }
}
