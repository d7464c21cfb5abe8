/*
 * Shows a child sprite with the highlight material while the mouse hovers, only during the
 * Gameplay timeline, and hides it again when the mouse leaves.
 */
using UnityEngine;

public class Portion : MonoBehaviour {

    private SpriteRenderer _spriteRenderer;
    private Material _defaultMaterial;
    private Material _highlightMaterial;

    // Use this for initialization
    private void Start()
    {
        // The sprite starts hidden and appears only on hover.
        if (_spriteRenderer == null)
        {
            _spriteRenderer = transform.GetComponentInChildren<SpriteRenderer>();
        }

        _spriteRenderer.enabled = false;
    }

    public void OnMouseEnter()
    {
        if (Singleton<TMLevel>.Instance.currentTimelineType != TMLevel.TimelineType.Gameplay)
        {
            return;
        }

        // Materials are fetched from MaterialManager on first hover, since Start only finds the
        // renderer.
        if (_spriteRenderer == null || _highlightMaterial == null)
        {
            _spriteRenderer = transform.GetComponentInChildren<SpriteRenderer>();
            _defaultMaterial = Singleton<MaterialManager>.Instance[MaterialManager.Mat.DEFAULT];
            _highlightMaterial = Singleton<MaterialManager>.Instance[MaterialManager.Mat.HIGHLIGHT];
        }

        _spriteRenderer.enabled = true;
        _spriteRenderer.material = _highlightMaterial;
    }

    public void OnMouseExit()
    {
        // Exits outside Gameplay are ignored too, so a sprite shown before a timeline change stays
        // visible.
        if (Singleton<TMLevel>.Instance.currentTimelineType != TMLevel.TimelineType.Gameplay)
        {
            return;
        }

        if (_spriteRenderer == null || _defaultMaterial == null)
        {
            _spriteRenderer = transform.GetComponentInChildren<SpriteRenderer>();
            _defaultMaterial = Singleton<MaterialManager>.Instance[MaterialManager.Mat.DEFAULT];
            _highlightMaterial = Singleton<MaterialManager>.Instance[MaterialManager.Mat.HIGHLIGHT];
        }

        _spriteRenderer.enabled = false;
        _spriteRenderer.material = _defaultMaterial;
    }
}
