/*
 * Runs every frame, also in the editor, and orders every SpriteRenderer in the scene by height as
 * -y*100 rounded, so lower objects draw in front; y 2.5 gives -250. Sprites tagged Background,
 * Slot or CashRegister keep their own order.
 */
using UnityEngine;

using System.Collections.Generic;

[ExecuteInEditMode]
public class SortingOrder : MonoBehaviour {	

	List<SpriteRenderer> sprites = new List<SpriteRenderer>();	

	void Start()
	{
		RefreshSortingOrder();
	}

    void Update()
    {
        RefreshSortingOrder();
    }



    void RefreshSortingOrder()
    {     
		sprites.Clear();
		sprites.AddRange(FindObjectsOfType<SpriteRenderer>());
		foreach(var s in FindObjectsOfType<SlotSortingList>())
		{
			if(s.parentSprite)
				sprites.Add(s.parentSprite);
		}

		for(int a=0;a<sprites.Count;a++)
		{
			if(sprites[a].tag != null 
			&& !sprites[a].CompareTag("Background") 
			&& !sprites[a].CompareTag("Slot") 
			&& !sprites[a].CompareTag("CashRegister"))
			{	
			
				float val = -(sprites[a].transform.position.y*100);				
				sprites[a].sortingOrder = Mathf.RoundToInt(val);			
			}
		
		}
    }

    
}
