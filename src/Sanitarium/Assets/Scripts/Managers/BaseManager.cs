/*
 * Empty generic base class that only ties Singleton<T> to its subclass.
 */
using UnityEngine;

/// <summary>
/// The constraint makes each subclass name itself as T.
/// </summary>
public class BaseManager<T> : Singleton<T>
    where T : BaseManager<T>
{

}
