/*
 * Makes this UI element follow target on screen by setting both anchors to target's viewport point
 * every frame. Nothing happens until Init has cached the RectTransform.
 */
using UnityEngine;

public class UsableUI : MonoBehaviour {

	public GameObject target;
	private bool _isInit;
	private RectTransform _rectT;
	
	public void Init()
	{
		this._rectT = this.GetComponent<RectTransform> ();
        _isInit = true;
	}
	
	private void Update (){
	    if (!_isInit || target == null) { return; }
		Vector3 v3Object = new Vector3(target.gameObject.transform.position.x,
		                               target.gameObject.transform.position.y, 0.0f);
		Vector3 v3Screen = Camera.main.WorldToViewportPoint(v3Object);
		
		// Flattens the element's own z to 0 before re-anchoring.
		this._rectT.position = new Vector3(this._rectT.position.x, this._rectT.position.y,0f);
		_rectT.anchorMin = v3Screen;
		_rectT.anchorMax = v3Screen;
		
	}
}
