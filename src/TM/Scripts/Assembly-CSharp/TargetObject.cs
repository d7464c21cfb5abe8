/*
 * Stores a single GameObject reference in a public serialized field.
 */
using UnityEngine;

public class TargetObject : MonoBehaviour
{
    public GameObject target;
}
