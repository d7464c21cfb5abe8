using UnityEngine;
using System.Linq;


//the furthermost node does not have to be initialized
//this should make implementing trashcans easy
public class Node : MonoBehaviour
{

    public enum Direction
    {
        n,
        e,
        s,
        w, 
    }

    public Direction direction = Direction.s;
    
    static public Node Find(string targetTag)
    {
        Node resultNode = null;
        try
        {

			if (targetTag == "Exit")
			{
				return GameObject.FindGameObjectWithTag ("Exit").GetComponent<Usable> ().nodeNPC;

			}


            var targetUsables = FindObjectsOfType<NodeUsable>()
                .Where(n => n != null && n.usable != null && n.usable.tag == targetTag)
                .ToList();


			string targetName = targetUsables.First().name;

			if (targetName.Any(char.IsDigit))
			{
				//go after linear index
				targetUsables = targetUsables.OrderBy(o => o.name).ToList();
			}
			else //find if there are numbers in parent
			{

				string parentName = targetUsables.First().transform.parent.name;

				if (parentName.Any(char.IsDigit))
				{


					targetUsables = targetUsables.OrderBy(o => o.transform.parent.name).ToList();
				}
				else
				{
					//order by something other before using it as parent
					targetUsables = targetUsables.OrderBy(o => o.transform.parent.parent.name).ToList();
				}
			}




			resultNode = targetUsables.Where(n => n.Free).FirstOrDefault();
            
			if (!resultNode)
			{
				resultNode = targetUsables.Where(n => n.Empty).FirstOrDefault();
			}
			if (!resultNode)
			{
				NodeUsable usableWithShortestQueue = null;
				int shortestQueue = 1000;

				foreach (NodeUsable nq in targetUsables)
				{
					int queueSize = nq.QueueLength;
					if (queueSize < shortestQueue)
					{
                        shortestQueue = queueSize;
                        usableWithShortestQueue = nq;
					}
				}

                resultNode = usableWithShortestQueue.LastNode;

			}

        }
        catch (System.Exception e)
        {
            Debug.LogError("Error when finding " + targetTag);
            Debug.LogError(e.Message + e.StackTrace);
        }

        return resultNode;

    }


    public virtual  bool Free
    {
        get { return true; }
    }

    public virtual bool Empty
    {
        get { return true; }
    }

    //called when character is leaving node. We don't need to check if it belongs to us. 
    public virtual bool Clear(Character character)
    {
        return true;
    }
    
    /// <summary>
    /// register chararcter in this node, if possible. If not, do something.
    /// </summary>
    /// <returns></returns>
    public virtual bool Register(Character chararcter)
    {
        return true;
    }

    /// <summary>
    /// called when character wants to leave wrong incoming node. We don't neet to check if it's our character.
    /// </summary>
    /// <param name="character"></param>
    /// <returns></returns>
    public virtual bool ClearIncoming(Character character)
    {
        return true;
    }


}
