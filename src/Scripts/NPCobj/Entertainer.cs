/*
 * Holds a table, required item ids, current seat and home tag.
 */
using UnityEngine;

class Entertainer : MonoBehaviour
{
    public Usable myTable;
    public string[] requiredItems;
    public NodeFollower currentSeat;
    public string homeTag;
}
