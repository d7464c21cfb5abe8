/*
 * Holds one inspector-set string, param, on a game object, with no behaviour.
 */
using UnityEngine;

public class ProductType : MonoBehaviour
{

    public string param = null;
}
