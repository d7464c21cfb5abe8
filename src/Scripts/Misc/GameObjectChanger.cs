/*
 * Change shows the objects linked to one state id: each object whose id equals the state is
 * activated, and every other non-null one is deactivated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameObjectChanger : MonoBehaviour 
{
    [Serializable]
    private struct Linker
    {
        public string id;
        public GameObject go;
    }

    [SerializeField]
    private List<Linker> _linkers = new List<Linker>();

    public void Change(string state)
    {
        foreach (Linker l in _linkers)
        {
            if (l.go != null)
            {
                l.go.SetActive(l.id == state);
            }
        }
    }
}
