/*
 * Holds the sprite renderers and game objects that StateDestroyed switched off and on, so the
 * destroyed look can be traced back.
 */
using System.Collections.Generic;
using UnityEngine;

public class DestroyedObjects : MonoBehaviour
{
    public List<SpriteRenderer> disabledSRs = new List<SpriteRenderer>();
    public List<GameObject> disabledGOs= new List<GameObject>();
    public List<SpriteRenderer> enabledSRs = new List<SpriteRenderer>();
    public List<GameObject> enabledGOs = new List<GameObject>();
}
