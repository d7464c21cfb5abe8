/*
 * Watches a queue node and, when a character stands on it, sends a named message to a usable,
 * either once or on a repeating cooldown.
 */
using UnityEngine;

[RequireComponent(typeof(NodeQueue))]
class NodeListener : MonoBehaviour
{
    NodeQueue _myNode;
    [Header("If hints contain this, the component is destroyed")]
    public string Destroyer = null;

    [Header("Function to be invoked in given usable")]
    public string InvokedFunction = null;
    public Usable InvokingUsable = null;

    public float Cooldown = 0;
    float _cooldown = 0;
    public bool OnlyOnce = true;


	// Use this for initialization
	void Start ()
	{
        // Removes itself at start when the player's hints already contain Destroyer.
        if ((PlayerProfile.Data as TMPlayerData).Hints.Contains(Destroyer))
        {
            Destroy(this);
            return;
        }

	    _myNode = GetComponent<NodeQueue>();

    }
	
	// Update is called once per frame
	void Update () {

        // A repeating listener waits Cooldown seconds between checks: a Cooldown of 2 checks about
        // every 2 seconds, and 0 checks every frame.
        if (!OnlyOnce && _cooldown < Cooldown)
        {
            _cooldown += Time.deltaTime;
            return;
        }



        if (_myNode.Character)
        {
            InvokingUsable.gameObject.SendMessage(InvokedFunction);


            // Repeating listeners also stop once Destroyer appears in the hints.
            if (OnlyOnce || (PlayerProfile.Data as TMPlayerData).Hints.Contains(Destroyer))
            {
                Destroy(this);
            }

        }

        if (_cooldown >= Cooldown)
        {
            _cooldown = 0;
        }
        
	}
}
