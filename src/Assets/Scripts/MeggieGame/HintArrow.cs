/*
 * Shows a hint arrow that removes itself once the player acts on what it points at, by listening
 * to every action added to a controllable's chain. The GameObject's name says what the arrow
 * points at: a usable's name, an item id, or item ids joined by '_' for a compound, where
 * currentPart is the index of the part now hinted. A wrong step during a compound makes the arrow
 * destroy itself and ask TMHintManager to respawn it from part 0. A correct part asks
 * TMHintManager for the next index.
 */
using UnityEngine;

public class HintArrow : MonoBehaviour
{
	private void Start()
	{
		Controllable.OnActionChainAddEv += OnActionAddToChain;
		if (gameObject.name == "ChangingRoom")
		{
			transform.rotation = Quaternion.Euler(0, 0, 315);
			transform.localPosition += new Vector3(1.35f, -1, 0);
		}
	}

	private void OnDestroy()
	{
		// Every way the arrow disappears passes through here, so every match or respawn also
		// restarts the hint timer.
		TMHintManager.Instance.ResetHintTimer();
		Controllable.OnActionChainAddEv -= OnActionAddToChain;
	}

	public int currentPart = 0;
	private void OnActionAddToChain(Usable targetUsable, ActionData aData)
	{
		if(targetUsable == null)
			return;
			
		if (targetUsable.name == gameObject.name)
		{
			Destroy(gameObject);
			return;
		}

		SlotItem targetItem = targetUsable.GetUsableSlotItem();
		if (targetItem == null)
			return;

		string itemId = targetItem.itemId;

		Stocker stocker = targetUsable.GetComponent<Stocker>();
		// An empty stocker does not count as an action on the item, so the arrow stays.
		if (stocker && stocker.stockerCount == 0)
			return;

		// if not all parts correct, spawn from beginning
		if (currentPart > 0 && aData.type != "ActionCompound")
		{
			// The replacement arrow keeps the same name and starts again at part 0.
			Destroy(gameObject);
			TMHintManager.Instance.SpawnHintArrow(name, 0);
			return;
		}

		if (aData.type == "ActionPickItem" || aData.type == "ActionPickStocker")
		{
			if (gameObject.name == itemId)
			{
				Destroy(gameObject);
				return;
			}
		}

		if(aData.type == "ActionPickStocker" || aData.type == "ActionTimedRestock")
		{
			if (stocker && stocker.targetStocker)
			{
				Usable targetUsable2 = stocker.targetStocker.GetComponent<Usable>();
				if (targetUsable2)
				{
					SlotItem targetItem2 = targetUsable2.GetUsableSlotItem();
					if (targetItem2)
					{
						string itemId2 = targetItem2.itemId;
						if (itemId2 != string.Empty)
						{
							// Contains rather than equality, so a compound name such as "cup_milk"
							// also matches a restock whose target stocker holds "milk".
							if (gameObject.name.Contains(itemId2))
							{
								Destroy(gameObject);
								return;
							}
						}
					}
				}
			}
		}

		if (aData.type == "ActionCompound")
		{
			if (gameObject.name.Contains(itemId))
			{
				// Example: with the name "cup_milk", itemId "cup" and currentPart 0, the split
				// gives ["cup","milk"]. At i=0 the arrow is destroyed, and at i=1 part 1 is
				// spawned before the loop breaks. If the match is on the last part, the loop ends
				// without spawning, which ends the hint.
				string[] partArray = gameObject.name.Split('_');
				if (partArray.Length == 1)
				{
					Destroy(gameObject);
					return;
				}

                // A name such as "cup_cup" is treated as done after one compound step.
                if (partArray[0] == partArray[1])
                {
                    Destroy(gameObject);
                    return;
                }

                bool readyToDestroy = false;
				for (int i = 0; i < partArray.Length; i++)
				{
					if(readyToDestroy)
					{
						TMHintManager.Instance.SpawnHintArrow(name, i);
						break;
					}

					if (partArray[i] == itemId && currentPart == i)
					{
						Destroy(gameObject);
						readyToDestroy = true;
					}
				}
			}
			else
			{
				// A compound that does not use the hinted item restarts the hint from part 0.
				Destroy(gameObject);
				TMHintManager.Instance.SpawnHintArrow(name, 0);	
			}
		}
	}
}
