using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

//Backend for per-elemnt invinite scroll
internal class ScrollingMenuInfiniteDrag : MonoBehaviour, IBeginDragHandler
{
    //On drag start stop the movement coroutine of every element
    public void OnBeginDrag(PointerEventData data)
    {
        GetComponent<ScrollRect>().movementType = ScrollRect.MovementType.Elastic;

        foreach (Transform element in transform)
        {
            try
            {
                ScrollingMenuInfiniteElement elementS =
                    element.GetComponent<ScrollingMenuInfiniteElement>();

                if (elementS.movementCoroutine != null)
                    elementS.StopCoroutine(elementS.movementCoroutine);
            }
            catch
            {
            }
        }
    }
};
