/*
 * Forwards completed actions to the MovieSetHelperUsable on the same object, and passes clicks to
 * the base handler only while its blockActions flag is off. The usable is fetched in Start, or
 * lazily on the first click.
 */
using UnityEngine;

public class StateMovieSetHelper : UsableState
{
	private MovieSetHelperUsable _usable;
	private bool _block = true;

	public override void Start()
	{
		_usable = GetComponent<MovieSetHelperUsable>();
		base.Start();
	}

	public override void OnActionComplete(Action action)
	{
		if (_usable != null)
		{
			_usable.OnActionPerformed();
		}
	}

	public override void OnMouseUp()
    {
        if (_usable == null)
        {
			_usable = GetComponent<MovieSetHelperUsable>();
		}
        if (!_usable.blockActions)
        {
            base.OnMouseUp();
        }
    }
}
