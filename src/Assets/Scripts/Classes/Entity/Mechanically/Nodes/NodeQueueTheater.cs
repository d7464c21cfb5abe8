using UnityEngine;

public class NodeQueueTheater : NodeQueue
{
    public ImageBubble imageBubble;

    void Update()
    {
		if (imageBubble.isActiveAndEnabled && _current == null) //if there's a bubble on your way to the usable, close it
		{
			imageBubble.CloseBubble (true);
		}
        
    }
}
