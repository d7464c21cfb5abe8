/*
 * Moves one parallax layer sideways in proportion to a parent position and passes that position on
 * to each child animation.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParalaxController : MonoBehaviour 
{
	public RectTransform rect;
	[Space(5f)]
	public List<ParalaxAnimation> paralaxAnimations;
	[HideInInspector]
	public Vector2 lastPosition;
	public float baseFactor = 10000f;
	[Range(-10, 10)]
	public float factor = 1;

	public void UpdatePosition(Vector2 parentPosition)
	{
		// Only x changes and y is kept. For example, parent x 0.001 with factor -2 and baseFactor
		// 10000 gives x = -20.
		rect.anchoredPosition = new Vector2( parentPosition.x * factor * baseFactor, rect.anchoredPosition.y );

		foreach (ParalaxAnimation paralaxAnimation in paralaxAnimations)
		{
			paralaxAnimation.UpdateAnimation( parentPosition );
		}

		// Because it is stored last, lastPosition still holds the previous call's value while the
		// child animations run.
		lastPosition = parentPosition;
	}
}
