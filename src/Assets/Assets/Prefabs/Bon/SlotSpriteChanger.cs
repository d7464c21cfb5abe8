/*
 * Sets sprites on listed renderers to match the item id held by _slotItem. UpdateSprites runs in
 * Start and after each item load in SlotItem. It gives every linker whose id matches its first
 * target sprite and, when clearIfNotFound is on, clears the rest. StartAnimation cycles the
 * matching linkers' frames every 0.2 seconds while _animate stays true.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;



[RequireComponent(typeof(SlotItem))]
public class SlotSpriteChanger : MonoBehaviour
{
    [System.Serializable]
    public struct SlotSpriteLinker
    {
        public string id;
        public List<Sprite> targetSprites;
        public SpriteRenderer spriteToChange;
    }

    public SlotItem _slotItem;
    bool _animate = false;
    public bool clearIfNotFound = true;
	public List<SlotSpriteLinker> items = new List<SlotSpriteLinker>();

    void Start()
    {
        UpdateSprites();
    }

    public void UpdateSprites()
    {
        foreach (SlotSpriteLinker linker in items)
        {
            try
            {
                // A failure in one linker, such as an empty sprite list or a missing renderer, is
                // swallowed so the remaining linkers still update.
                if (_slotItem.itemId == linker.id)
                {
                    linker.spriteToChange.sprite = linker.targetSprites[0];
                }
                else if (clearIfNotFound)
                    linker.spriteToChange.sprite = null;
            }
            catch { }

        }
    }

    public void StartAnimation()
    {
        _animate = true;
        StartCoroutine(Animate());
    }

    public void StopAnimation()
    {
        _animate = false;
        StopCoroutine(Animate());
    }

    public IEnumerator Animate()
    {
        while (_animate)
        {
            yield return new WaitForSeconds(0.2f);
			foreach (SlotSpriteLinker linker in items)
            {
                try
                {                    
                    // Linkers with a single sprite are left alone. Non-matching linkers with more
                    // than one sprite are cleared whatever clearIfNotFound says.
                    if(linker.targetSprites.Count>1)
                    {
                        if (_slotItem.itemId == linker.id)
                        {
                            // Frames advance in list order and wrap from last to first. A sprite
                            // that is not in the list gives IndexOf -1, so the cycle restarts at
                            // index 0.
                            if(linker.spriteToChange.sprite == linker.targetSprites.Last())
                                linker.spriteToChange.sprite = linker.targetSprites[0];
                            else linker.spriteToChange.sprite = linker.targetSprites[linker.targetSprites.IndexOf(linker.spriteToChange.sprite) + 1];  
                        }
                        else
                            linker.spriteToChange.sprite = null;
                    }
                }
                catch { }
            }
        }
    }

 

}
