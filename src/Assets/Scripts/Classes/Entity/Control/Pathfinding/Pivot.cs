/*
 * Returns a world position shifted from this object's transform by offset, and it also runs in
 * edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Pivot : MonoBehaviour
{

    public Vector3 offset = Vector3.zero;

    public Vector3 Position()
    {
        return transform.position + offset  ;
    }
}
