/*
 * Plays the sound named by soundId through SoundManager whenever a pointer presses down on this UI
 * object.
 */
using UnityEngine;

using UnityEngine.EventSystems;
using UnityEngine.UI;


public class SimpleSound : MonoBehaviour, IPointerDownHandler
{
    public string soundId;
    
    public void OnPointerDown(PointerEventData eventData)
    {
        Singleton<SoundManager>.Instance.TryPlaySound(soundId);
    }
}
