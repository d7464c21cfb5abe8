/// <summary>
/// Gathers the actors a movie scene needs before it plays. Start asks the controller to call actors
/// and run the start events, and each fired ActionAct or ActionActorRequireItem is passed to the
/// controller to register. Each OnActorRegistered call raises a counter that only Start resets.
/// When it reaches the current scene's ActorsCount, the director's ActionDirectorWait is forced to
/// time out and OnService is sent. OnActorsFailed services that wait instead, runs the fail events
/// and sends OnTimeout. Clicks always request the empty action.
/// </summary>
public class StateSetRequireActors : UsableState
{
    private Usable _usable;
    private MovieSetController _controller;
    private int _registeredActors;

    public override void Start()
    {
        _usable = GetComponent<Usable>();
        _registeredActors = 0;
        _controller = GetComponent<MovieSetController>();
        if (_controller != null)
        {
            _controller.CallActors();
            _controller.InvokeStartEvents();
        }
        base.Start();
    }

    public override void OnActionFire(Action action)
    {
        if (action is ActionAct || action is ActionActorRequireItem)
        {
            _controller.RegisterActor(action);
        }
    }

    public void OnActorRegistered()
    {
        _registeredActors++;
        if (_registeredActors >= Singleton<TMLevel>.Instance.MovieSet.CurrentScene.ActorsCount)
        {
            if (_usable.nodeNPC.Character != null)
            {
                ActionDirectorWait component = _usable.nodeNPC.Character.GetComponent<ActionDirectorWait>();
                if (component != null)
                {
                    component.ForceTimeout();
                }
            }
            _usable.SendFSMEvent("OnService");
        }
    }

    public void OnActorsFailed()
    {
        if (_usable.nodeNPC.Character != null)
        {
            ActionDirectorWait component = _usable.nodeNPC.Character.GetComponent<ActionDirectorWait>();
            if (component != null)
            {
                component.TryService();
            }
        }
        if (_controller != null)
        {
            _controller.InvokeFailEvents();
        }
        _usable.SendFSMEvent("OnTimeout");
    }

    public override void OnActionTimeout(Action action)
    {
    }

    public override void OnActionService(Action action)
    {
    }
    public override void OnMouseUp()
    {
        reActionData = Singleton<ActionManager>.Instance["controllableEmpty"];
        base.OnMouseUp();
    }
}
