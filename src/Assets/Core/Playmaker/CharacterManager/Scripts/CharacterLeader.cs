/*
 * Spawns a leader character's group of followers from a list of prefab names and keeps them moving
 * with the leader. InitGroup must supply that list before Start's delayed calls fire. Each
 * TrySpawnFollower call uses the next entry: it loads the prefab from Resources under
 * Prefabs/Actors, places the new character and links it to this character as its leader. Once the
 * last entry is spawned, GuideFollowers sends the followers to the leader's queue nodes. GoSolo
 * releases the followers and removes this component, while destroying the component any other way
 * also destroys every follower still listed.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Character))]
public class CharacterLeader : MonoBehaviour
{
    /// <summary>
    /// Index of the next groupConfig entry to spawn; because it starts at 1, entry 0 is never
    /// spawned here.
    /// </summary>
    private int toSpawn = 1;
    private string[] groupConfig;
    public List<Character> followers = new List<Character>();

    public CharacterLeader()
    {
    }

    public void InitGroup(string[] groupConfig)
    {
        this.groupConfig = groupConfig;
    }

    protected void Start()
    {
        // Three calls, 0.1 s apart, so this path spawns at most three followers (entries 1 to 3);
        // with a shorter list the extra calls return early.
        Utils.DelayedCall(this, 0.1f, delegate
        {
            TrySpawnFollower();
        }, false);
        Utils.DelayedCall(this, 0.2f, delegate
        {
            TrySpawnFollower();
        }, false);
        Utils.DelayedCall(this, 0.3f, delegate
        {
            TrySpawnFollower();
        }, false);
    }

    public void TrySpawnFollower()
    {
        if (toSpawn >= this.groupConfig.Length)
        {
            return;
        }
        string text = this.groupConfig[toSpawn];
        // An empty entry returns without advancing toSpawn, so that entry and every later one are
        // never spawned by any call.
        if (text == string.Empty)
        {
            return;
        }
        this.toSpawn++;
        Character characterOfType = (Instantiate(Resources.Load("Prefabs/Actors/" + text, typeof(GameObject))) as GameObject).GetComponent<Character>();
        characterOfType.characterType = Character.CharacterType.generic;
        characterOfType.transform.position = base.transform.position;
        characterOfType.isFollower = true;
        characterOfType.leader = base.GetComponent<Character>();
        // Followers become siblings of the leader under its parent, not its children.
        characterOfType.transform.SetParent(base.transform.parent);
        this.followers.Add(characterOfType);
        if (toSpawn >= this.groupConfig.Length)
        {
            this.GuideFollowers();
        }
    }

    /// <summary>
    /// Returns true when nothing was spawned (no spawn point, no children under it, list exhausted
    /// or empty entry) and false after a successful spawn.
    /// </summary>
    public bool TrySpawnFollower(GameObject spawnPoint)
    {
        if (!spawnPoint)
        {
            return true;
        }
        if (spawnPoint.transform.childCount == 0)
        {
            return true;
        }
        if (toSpawn >= this.groupConfig.Length)
        {
            return true;
        }
        string text = this.groupConfig[toSpawn];
        if (text == string.Empty)
        {
            return true;
        }
        this.toSpawn++;
        Character characterOfType = (Instantiate(Resources.Load("Prefabs/Actors/" + text, typeof(GameObject))) as GameObject).GetComponent<Character>();
        characterOfType.characterType = Character.CharacterType.generic;
        // toSpawn was already incremented, so the first follower (toSpawn 1 → 2) uses child 0 and
        // the second uses child 1; the spawn point needs one child per spawned follower.
        characterOfType.transform.position = spawnPoint.transform.GetChild(toSpawn - 2).position;
        characterOfType.isFollower = true;
        characterOfType.leader = base.GetComponent<Character>();
        characterOfType.transform.SetParent(base.transform.parent);
        this.followers.Add(characterOfType);
        if (this.toSpawn >= this.groupConfig.Length)
        {
            this.GuideFollowers();
        }
        return false;
    }

    public void ForceFollowersLeave()
    {
        foreach (Character character in this.followers)
        {
            character.MoveToNode(base.GetComponent<Character>().GetTargetNode());
        }
    }

    public void GoSolo()
    {
        foreach (Character character in this.followers)
        {
            character.leader = null;
            Singleton<ActionManager>.Instance.CreateAction(Singleton<ActionManager>.Instance["actionLeave"], character.gameObject, null);
        }
        // Clearing the list before Destroy keeps OnDestroy from destroying the followers that were
        // just sent away.
        this.followers.Clear();
        Destroy(this);
    }

    public void GuideFollowers()
    {
        Node targetNode = base.GetComponent<Character>().GetTargetNode();
        for (int i = 0; i < this.followers.Count; i++)
        {
            // Follower i goes to the i-th follower node only when the leader's target is a
            // NodeQueue that has such a node and no character holds it; otherwise that follower
            // stays where it is.
            if (targetNode is NodeQueue && (targetNode as NodeQueue).followerNodes.Length > i && !(targetNode as NodeQueue).followerNodes[i].Character && (targetNode as NodeQueue).followerNodes[i].Character != this.followers[i])
            {
                this.followers[i].MoveToNode((targetNode as NodeQueue).followerNodes[i]);
            }
        }
    }

    private void OnDestroy()
    {
        foreach (Character character in this.followers)
        {
            if (character != null)
            {
                // Followers are removed immediately along with the leader; entries already
                // destroyed compare equal to null and are skipped.
                DestroyImmediate(character.gameObject);
            }
        }
    }
}
