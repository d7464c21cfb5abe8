using UnityEngine;

public class MechAnimTester : MonoBehaviour
{
    private Animator _animator;

    private bool _infoShown;

    private float _infoHideTime;
    private float _frameShowTime;

    private void Start()
    {
        _animator = GetComponent<Animator>();

        // Clip lengths are read once so that later key presses can wait for the menu show or the
        // info hide to finish.
        _frameShowTime = _animator.GetAnimationClipDuration("MenuShow");
        _infoHideTime = _animator.GetAnimationClipDuration("InfoHide");
    }

    private void SwapInfoState()
    {
        if (_infoShown)
        {
            _animator.Play("InfoHide", 1);
        }
        else
        {
            _animator.Play("InfoShow", 1);
        }

        _infoShown = !_infoShown;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.S))
        {
            _animator.Play("MenuShow", 0);

            Utils.DelayedCall(this, _frameShowTime, () => {
                _animator.Play("InfoShow", 1);

                _infoShown = true;
            });
        }

        if (Input.GetKeyDown(KeyCode.H))
        {
            // If the info is already hidden, delay stays 0, so the menu hide does not wait for an
            // info hide.
            float delay = 0;

            if (_infoShown)
            {
                delay = _infoHideTime;

                SwapInfoState();
            }

            Utils.DelayedCall(this, delay, () => {
                _animator.Play("MenuHide", 0);
            });
        }

        if (Input.GetKeyDown(KeyCode.I))
        {
            SwapInfoState();
        }
    }
}
