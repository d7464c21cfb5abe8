/*
 * At Start, copies the three serialized sorting settings onto the required sibling Canvas, so the
 * override flag, layer name and order in layer set in the inspector take effect there.
 */
using UnityEngine;

[RequireComponent(typeof(Canvas))]
public class CanvasOverrideProhibiter : MonoBehaviour
{
	[SerializeField]
	private bool _overrideSorting;

	[SerializeField]
	private string _sortingLayer = "Default";

	[SerializeField]
	private int	_orderInLayer = 30000;

	private Canvas	_canvas;


	private void Start ()
	{
		this._canvas = GetComponent<Canvas>();
		this._canvas.overrideSorting = this._overrideSorting;
		this._canvas.sortingLayerName = this._sortingLayer;
		this._canvas.sortingOrder = this._orderInLayer;
	}
}
