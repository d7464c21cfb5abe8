/*
 * Keeps a usable object locked while it is handled as a non-player one. Init blocks its
 * UsableState, disables its Usable and loads the default, highlight and blinking materials. The
 * mouse handlers then swap those materials on every collected sprite renderer. StartBlinking makes
 * blinking the resting look that mouse exit returns to. Destroy undoes Init by resetting the
 * default material and unblocking the object, then removes this component.
 */
using UnityEngine;
using System.Collections.Generic;

public class StateNonPlayer : MonoBehaviour
{
    private UsableState _currentState;
    private Usable _currentUsable;
    private Material _defaultMaterial;
    private Material _highlightMaterial;
    private Material _blinkingMaterial;
    private bool _isBlinking = false;
    private HashSet<SpriteRenderer> _spriteRenderers = new HashSet<SpriteRenderer>();

    public void Init()
    {
        _currentState = GetComponent<UsableState>();
        _currentUsable = GetComponent<Usable>();
        _currentState.isBlocked = true;
        _currentUsable.enabled = false;
        // Renderers are gathered only once, so calling Init again does not rescan, and the HashSet
        // absorbs any renderer that both passes below find.
        if (_spriteRenderers.Count == 0)
        {
			_spriteRenderers.UnionWith(transform.GetComponentsInChildren<SpriteRenderer>());
		
			// GetComponentsInChildren skips inactive objects by default, so this pass also picks
			// up renderers on inactive direct children.
			for (int i = 0; i < transform.childCount; i++)
			{
				SpriteRenderer renderer = transform.GetChild(i).GetComponent<SpriteRenderer>();
				if(renderer != null)
				{
					_spriteRenderers.Add(renderer);
				}
			}
        }
        _defaultMaterial = Singleton<MaterialManager>.Instance[MaterialManager.Mat.DEFAULT];
        _highlightMaterial = Singleton<MaterialManager>.Instance[MaterialManager.Mat.HIGHLIGHT];
        _blinkingMaterial = Singleton<MaterialManager>.Instance[MaterialManager.Mat.BLINKING];
	}

	public void Destroy()
	{
		foreach (SpriteRenderer s in _spriteRenderers)
		{
			s.material = _defaultMaterial;
		}
		_currentState.isBlocked = false;
		_currentUsable.enabled = true;
        Destroy(this);
    }

    public void OnMouseEnter()
    {
		if (_spriteRenderers != null) 
		{
			// Loaded here as well in case the mouse arrives before Init has run.
			if(_highlightMaterial == null)
            {
                _highlightMaterial = Singleton<MaterialManager>.Instance[MaterialManager.Mat.HIGHLIGHT];
            }
			foreach (SpriteRenderer s in _spriteRenderers) 
			{
				s.material = _highlightMaterial;
			}
		}
	}

    public void OnMouseExit()
    {
		if (_spriteRenderers != null) 
		{
			if (_blinkingMaterial == null)
            {
                _blinkingMaterial = Singleton<MaterialManager>.Instance[MaterialManager.Mat.BLINKING];
            }
			foreach (SpriteRenderer s in _spriteRenderers) 
			{
                // After StartBlinking, leaving with the mouse restores the blinking material
                // instead of the default one.
                if (_isBlinking)
                {
                    s.material = _blinkingMaterial;
                }
                else
                {
                    s.material = _defaultMaterial;
                }
			}
		}
    }

    /// <summary>
    /// Call this once to start the blinking animation.
    /// </summary>
    public void StartBlinking()
    {
        _isBlinking = true;
        foreach (SpriteRenderer s in _spriteRenderers)
        {
            s.material = _blinkingMaterial;
        }
    }
}
