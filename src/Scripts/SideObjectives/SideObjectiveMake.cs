/*
 * MonoBehaviour with only an empty constructor and no other members.
 */
using UnityEngine;

public class SideObjectiveMake : MonoBehaviour
{
    public SideObjectiveMake()
    {
    }
}
