/*
 * Tracks the distance walked by the playable character, as reported through Character.OnWalk. The
 * objective completes once that distance reaches param, and the meter shows it as a fraction of
 * param.
 */
using UnityEngine;

public class SideObjectiveDistance : SideObjective {
	
	public SideObjectiveDistance()
						:base()
	{
	}

	
	public override void UpdateMeter()		
	{
		if(_sideObjectiveFill == null)
			return;
		_sideObjectiveFill.fillAmount = sideObjectiveInfo.counter / (float)Utils.ToInt(sideObjectiveInfo.param);	
	}

    public void CustomCheck(float distance, string characterName)
    {
           
            if (sideObjectiveInfo.sideObjectiveCompleted)
				return;
			   
			if (!isActive)
                            return;
				
			// Walk reports for other characters are ignored.
			if (characterName!=Singleton<TMLevel>.Instance.playableCharacter)
				return;	
			
			

		// The reported distance replaces counter rather than adding to it, and the cast truncates,
		// so 12.9 becomes 12.
		sideObjectiveInfo.counter = (int)distance;
        UpdateMeter();		
        // With >=, a report that overshoots param still completes.
        if (sideObjectiveInfo.counter >= Utils.ToInt(sideObjectiveInfo.param))
        {
				OnComplete();				
			
		}
    }
	
	protected override void Init()
	{
		if(_isInit)
                    return;
		
			base.Init();
			Character.OnWalk+=CustomCheck;
	}
	
	public override void OnDestroy()
	{		
		Character.OnWalk-=CustomCheck;
		base.OnDestroy();
		
		
	}	
        
        public void Update()
        {
            // Pressing D logs the current counter.
            if (Input.GetKeyDown(KeyCode.D))
            {
                Debug.Log("DISTANCE TRAVELED: " + sideObjectiveInfo.counter);
            }
        }
		
}
