/*
 * A hidden object that can be shown and hidden with animations picked by its Node direction and
 * can be caught by a click. isHiding marks it as hidden or caught, so Hide and OnMouseUp each take
 * effect once per Show.
 */
using UnityEngine;
using System;

public class HidingObject : HiddenObject {

	[SerializeField] private string _spawnSound;
	[SerializeField] private string _catchSound;

	public bool destroy;
	public bool isHiding;

	private string animation;
	private Animator animator;
	public string animationN, animationS, animationEW;

	public override void Start()
	{
		base.Start();
		animator = GetComponent<Animator>();
		// East and west share animationEW; the other two directions each have their own clip.
		switch(GetComponent<Node>().direction)
		{
			case Node.Direction.n:
				animation = animationN;
				break;
			case Node.Direction.s:
				animation = animationS;
				break;
			case Node.Direction.e:
				animation = animationEW;
				break;
			case Node.Direction.w:
				animation = animationEW;
				break;
		}
	}

	public void Hide(bool withAnimations = true)
	{
		if(isHiding) return;
		isHiding = true;
		if(withAnimations)
		{
			animator.Play(animation+"_hide");
			// The object stays active for 0.4 seconds so the "_hide" clip can play before it is
			// switched off.
			Utils.DelayedCall(this, 0.4f, () => 
			{
				this.gameObject.SetActive(false);
			});
		}else
		{
			this.gameObject.SetActive(false);
		}
	}

	public void Show()
	{
		this.gameObject.SetActive(true);
		isHiding = false;
		GetComponent<Collider2D>().enabled = true;
		if(_spriteRenderer) _spriteRenderer.material = Singleton<MaterialManager>.Instance[MaterialManager.Mat.DEFAULT];
		// Show can run before Start has set animator, so it is fetched here too.
		if(!animator) animator = GetComponent<Animator>();
		animator.Play(animation);
		if(!String.IsNullOrEmpty(_spawnSound))
			Singleton<SoundManager>.Instance.TryPlaySound(_spawnSound, 0);
	}

	public override void OnMouseUp()
	{
		if(isHiding) return;
		base.OnMouseUp();
		// Setting isHiding stops a later timed Hide from the manager from acting on a caught
		// object.
		isHiding = true;
		if(!String.IsNullOrEmpty(_catchSound))
		{
			Singleton<SoundManager>.Instance.TryPlaySound(_catchSound, 0);	
		}

		if(destroy)
		{
			Destroy(this.gameObject, 0.5f);
		}
	}

}
