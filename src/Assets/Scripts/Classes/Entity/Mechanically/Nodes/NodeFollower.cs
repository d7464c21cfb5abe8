using UnityEngine;

public class NodeFollower : Node
{
    public NodeQueue parentNode = null;

    private Character _current = null;

    public override bool Free
    {
        get { return _current == null; }
    }


    public override bool Empty
    {
        get { return _current == null; }
    }

    public Character Character
    {
        get
        {
            return _current;
        }
    }


    /// <summary>
    /// called when character is leaving node. We don't need to check if it belongs to us. 
    /// </summary>
    /// <param name="character"></param>
    /// <returns></returns>
    public override bool Clear(Character character)
    {
        if (_current != character)
        {
            return false;
        }

        _current = null;
        parentNode.OnFollowerClear();


        return true;
    }

    /// <summary>
    /// register chararcter in this node, if possible
    /// </summary>
    /// <param name="character"></param>
    /// <returns></returns>
    public override bool Register(Character character)
    {
        if (_current != null)
        {
            return false;
        }

        _current = character;
        return true;
    }
}
