/*
 * Each LateUpdate copies _parentSprite's order plus _difference, so changes made during Update
 * that frame are picked up.
 */
using UnityEngine;

public class SortingInheriter : MonoBehaviour 
{

	[SerializeField]
	private SpriteRenderer _parentSprite;

	[SerializeField]
	private int _difference;

	private SpriteRenderer _sprite;

	void Awake()
	{
		_sprite = GetComponent<SpriteRenderer>();
	}

	void LateUpdate () 
	{
		_sprite.sortingOrder = _parentSprite.sortingOrder + _difference;
	}
}
