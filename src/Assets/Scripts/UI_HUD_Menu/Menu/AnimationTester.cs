/*
 * Previews UI animations by keyboard. One second after start it deactivates the hide objects and
 * activates the show objects. After that, each key press plays a configured state on its animator:
 * 1–3 the star animators, 4–6 the photo animators, 7 mouse, 8 diamond, 9 product, 0 coins, and Q
 * and E the window in and out states on main.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimationTester : MonoBehaviour
{
    public List<GameObject> hide;
    public List<GameObject> show;
    public Animator main, S1, S2, S3, P1, P2, P3, mouseA, coinsA, diamondA, productA;
    /// <summary>
    /// Each string is passed to Animator.Play as a state name, so it must match a state on the
    /// target animator or nothing plays.
    /// </summary>
    public string star123, mouse7, diamond8, coins0, product9, photo456, windowIN_Q, windowOUT_E;

    private void Start()
    {
        Utils.DelayedCall(this, 1f, () =>
        {
            foreach (GameObject gameObject in hide)
            {
                gameObject.SetActive(false);
            }
            foreach (GameObject gameObject in show)
            {
                gameObject.SetActive(true);
            }
        }, true);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            // All three star animators share the star123 state; the digit only selects which
            // animator plays it.
            S1.Play(star123);
        }
        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            S2.Play(star123);
        }

        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            S3.Play(star123);
        }


        if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            P1.Play(photo456);
        }
        if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            P2.Play(photo456);
        }
        if (Input.GetKeyDown(KeyCode.Alpha6))
        {
            P3.Play(photo456);
        }


        if (Input.GetKeyDown(KeyCode.Alpha7))
        {
            mouseA.Play(mouse7);
        }
        if (Input.GetKeyDown(KeyCode.Alpha8))
        {
            diamondA.Play(diamond8);
        }
        if (Input.GetKeyDown(KeyCode.Alpha9))
        {
            productA.Play(product9);
        }

        if (Input.GetKeyDown(KeyCode.Alpha0))
        {
            coinsA.Play(coins0);
        }

        if (Input.GetKeyDown(KeyCode.E))
        {
            main.Play(windowOUT_E);
        }

        if (Input.GetKeyDown(KeyCode.Q))
        {
            main.Play(windowIN_Q);
        }
    }
}
