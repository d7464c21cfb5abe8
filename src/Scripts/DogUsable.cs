/*
 * A dog waits at a feeding place and changes its emote as that place's state changes. When a
 * StateFed exists, Init rewrites the data to show its belly for a very long duration at the fed
 * place. It also removes any click animation component. Fire finds the place by the tag in
 * aData.item, notifies it and disables the dog's collider.
 */
using UnityEngine;

public class ActionDogFeeding : Action
{
    private Usable _dogPlace;

    private bool _startedWorking;
    private float timeElapsed;
    private bool barked = false;
    public bool forceLeave = false;

    public override void Init(ActionData aData)
    {
		if(FindObjectOfType<StateFed>())
        {
            aData.emot = "showbelly";
            aData.duration = "1000000";
            aData.item = FindObjectOfType<StateFed>().tag;
            aData.target = FindObjectOfType<StateFed>().transform.GetChild(0).name;
            this.aData = aData;
        }
        base.Init(aData);

        // Destroy for feedings
        if(GetComponentInChildren<AnimateAndSoundOnClick>())
        {
            Destroy(GetComponentInChildren<AnimateAndSoundOnClick>());
        }
    }

    public override void Fire()
    {
        base.Fire();

        _dogPlace = GameObject.FindWithTag(aData.item).GetComponent<Usable>();
        if(_dogPlace != null)
        {
            _dogPlace.OnActionFire(this);
        }

        GetComponent<Character>().collider.enabled = false;
    }

    public override void Update()
    {
        if(_isFired && _dogPlace)
        {
            if(_dogPlace.GetCurrentState().id == "dogFeedingInProgress")
            {
                aData.emot = "sniffair";
            }
            if(_dogPlace.GetCurrentState().id == "dogRequireFeeding")
            {
                // While feeding is required, time accumulates. Past 5 seconds, the emote becomes a
                // bark and the sound plays once. Past 6, everything resets, so the cycle repeats.
                this.timeElapsed += Time.deltaTime;
                if(this.timeElapsed > 5)
                {
                    aData.emot = "bark_idle";
                    if(!this.barked)
                    {
                        Singleton<SoundManager>.Instance.TryPlaySound("DogBark", 0);
                        this.barked = true;
                    }
                }
                if(this.timeElapsed > 6)
                {
                    aData.emot = "idle";
                    this.timeElapsed = 0;
                    this.barked = false;
                }
            }
            if(_dogPlace.GetCurrentState().id == "dogFed")
            {
                aData.emot = "showbelly_e";
            }
        }
        base.Update();
    }
    
    /// <summary>
    /// The empty override means the base completion never runs for this action.
    /// </summary>
    public override void OnComplete()
    {
    }
}
