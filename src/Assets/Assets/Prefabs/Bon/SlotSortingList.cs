/*
 * Runs every frame, also in the editor, and stacks the listed children above parentSprite: child a
 * gets the parent's order plus a. With no parent, y 1.234 gives 123 plus a.
 */
using UnityEngine;

using System.Collections.Generic;

[ExecuteInEditMode]
public class SlotSortingList : MonoBehaviour
{
	public SpriteRenderer parentSprite;
	public List<SpriteRenderer> childrenSprites = new List<SpriteRenderer>();

    public void Update()
    {

        for (int a=0;a<childrenSprites.Count;a++)
        {
            if(childrenSprites[a])
            {
                if(parentSprite)
                    childrenSprites[a].sortingOrder = parentSprite.sortingOrder + a;
                else
                {
                    childrenSprites[a].sortingOrder = Mathf.RoundToInt(transform.position.y*100)+a;                
                }
            }
        }
      
    }
}
