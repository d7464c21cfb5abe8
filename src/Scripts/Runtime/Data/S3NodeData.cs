/// <summary>
/// This is a basic layout for a S³-mission node, to easily adjust a project to
/// this framework.
/// Use this as a Base-Node for your Project
/// Use YGD.MyCustomNode (other=T : YGD<T>) as a basic code to create you
/// Project-Specific code
/// VERY IMPORTANT: This DATA can be serialized, but no more segmented Data!
/// </summary>
public abstract class S3NodeData<T> : YedGraphNodeBaseData<T> where T :
    S3NodeData<T>, new()
{
    /// <summary>
    /// Possible node states.
    /// </summary>
    public enum State
    {
        Inactive, Active, Done
    }

    /// <summary>
    /// The current state of the node.
    /// </summary>
    public S3NodeData<T>.State state;
}
