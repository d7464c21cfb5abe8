/// <summary>
/// Base for counters that map a float Value onto some visual, with the value kept in _value.
/// </summary>
public abstract class BaseCounter : UnityEngine.MonoBehaviour
{
    protected float _value;
    
    public abstract float Value { get; set; }
}
