/*
 * Forwards mouse up, enter and exit from this object's collider to the Character on its parent,
 * doing nothing while time scale is 0 or when the parent has no Character.
 */
using UnityEngine;

public class CharacterMouseEvent : MonoBehaviour
{
    public CharacterMouseEvent()
    {
    }

    public void OnMouseUp()
    {
        if (Time.timeScale == 0f)
        {
            return;
        }
        // Assumes a parent transform exists; on a root object this line would throw.
        if (base.transform.parent.GetComponent<Character>() != null)
        {
            base.transform.parent.GetComponent<Character>().OnMouseUp();
        }
    }

    public void OnMouseEnter()
    {
        if (Time.timeScale == 0f)
        {
            return;
        }
        if (base.transform.parent.GetComponent<Character>() != null)
        {
            base.transform.parent.GetComponent<Character>().OnMouseEnter();
        }
    }

    public void OnMouseExit()
    {
        if (Time.timeScale == 0f)
        {
            return;
        }
        if (base.transform.parent.GetComponent<Character>() != null)
        {
            base.transform.parent.GetComponent<Character>().OnMouseExit();
        }
    }
}
