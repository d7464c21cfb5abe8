using UnityEngine;

/// <summary>
/// Simple Singleton pattern in MonoBehaviours.
/// Will create an instance in runtime if it doesn't exist, but only if the object is active.
/// Calls Init on creation. Can be overriden in derived classes.
/// Will not be destroyed on level load.
/// Instance.Init() is your friend.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    protected static T _instance;
    
    public static T Instance
    {
        get
        {
            if (_destroyed)
                return null;
            
            if (_instance == null)
            {
                _instance = (T)FindObjectOfType(typeof(T));
                if (_instance == null)
                {
                    GameObject go = new GameObject(typeof(T).Name);
                    _instance = go.AddComponent<T>();
                    _instance.Init();
                }
            }
            return _instance;
        }
    }
    
    private static bool _destroyed;

    public virtual void Awake()
    {
        _destroyed = false;

        if (transform.root == transform)
            DontDestroyOnLoad(gameObject);
    }

    protected virtual void OnApplicationQuit()
    {
    }
    
    public virtual void Init()
    {
        
    }
}
