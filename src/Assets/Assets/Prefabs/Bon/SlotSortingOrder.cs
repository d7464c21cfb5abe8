/*
 * Runs every frame, also in the editor, and keeps targetSprite and each additional sprite at
 * parentSprite's order plus sortingLayerOffset plus one. With useLinker on, parentSprite is taken
 * from the grandparent's UpgradableLinker: the "Sprites/Upgraded/main" renderer when isUpgraded is
 * true, otherwise "Sprites/Normal/main", both found by path and cached.
 */
using UnityEngine;



[ExecuteInEditMode]
public class SlotSortingOrder : MonoBehaviour
{
	public SpriteRenderer parentSprite;
	public SpriteRenderer targetSprite;
	public SpriteRenderer[] additionalSprites;
	public int sortingLayerOffset;
    public bool useLinker = true;

    SpriteRenderer _normalSprite;
    SpriteRenderer _upgradedSprite;
    UpgradableLinker _parentLinker;

	void Awake()
	{		
		_normalSprite = null;
        _upgradedSprite = null;
        _parentLinker = null;
	}

	void Start()
	{
		_normalSprite = null;
		_upgradedSprite = null;
		_parentLinker = null;
	}


    public void Update()
    {
        if (useLinker)
        {
            // Finding the linker takes a frame of its own, so sprites are resolved from the next
            // Update on, and the search repeats every frame while no linker is found.
            if (_parentLinker == null)
            {
                _parentLinker = transform.parent.transform.parent.gameObject.GetComponent<UpgradableLinker>();
            }
            else
            {
                if (_normalSprite == null)
                {
                    _normalSprite = GameObject.Find(_parentLinker.gameObject.name + "/Sprites/Normal/main").GetComponent<SpriteRenderer>();
                }
                if (_upgradedSprite == null)
                {
                    // The upgraded sprite is optional. While it is missing, an upgraded linker
                    // leaves parentSprite null, which skips the ordering below.
                    if (GameObject.Find(_parentLinker.gameObject.name + "/Sprites/Upgraded/main") != null)
                        _upgradedSprite = GameObject.Find(_parentLinker.gameObject.name + "/Sprites/Upgraded/main").GetComponent<SpriteRenderer>();                
                }

                if (_parentLinker.isUpgraded)
                {
                    parentSprite = _upgradedSprite;
                }
                else
                {
                    parentSprite = _normalSprite;
                }  
            }
        }

		if (parentSprite != null && targetSprite != null)
		{                              
			// Example: a parent order of 10 and an offset of 2 give 13.
			targetSprite.sortingOrder = parentSprite.sortingOrder + sortingLayerOffset + 1;
			if(additionalSprites.Length>0)
			{
				foreach(var s in additionalSprites)
				{
					s.sortingOrder = parentSprite.sortingOrder + 1 + sortingLayerOffset;
				}   
			}
		}
      
    }



}
