/*
 * Turns a horizontal position into a layer weight for an Animator. Callers pass a parent position
 * to UpdateAnimation, which picks the base-layer direction animation and stores the weight; Update
 * applies that weight to finalLayerIndex every frame.
 */
using UnityEngine;

public class ParalaxAnimation : MonoBehaviour
{
    public Animator animator;
    public int baseLayerIndex;
    public string leftAnim, rightAnim, bounceAnim;

    public int finalLayerIndex = 1;
    public int bounceLayerIndex = 2;

    [Space(5)][Header("Left Ranges")]
    public float leftFrom, leftTo;

    [Space(5)][Header("Right Ranges")]
    public float rightFrom, rightTo;

    [Space(2)]
    public bool bounce;

    private float _currentWeight;
    private float _midPoint;

    public void UpdateAnimation(Vector2 parentPosition)
    {
        float value = parentPosition.x;

        float added = 0;

        bool changed = false;

        //if in left range
        if (value >= leftFrom && value <= leftTo)
        {
            // Example: leftFrom 0, leftTo 100 and x 25 give (25 − 0)/(0 − 100) = -0.25, which is
            // made positive below.
            added = (value - leftFrom) / (leftFrom - leftTo);
            changed = true;
        }

        //if in right range
        if (value >= rightFrom && value <= rightTo)
        {
            // Example: rightFrom 300, rightTo 400 and x 350 give (350 − 400)/(300 − 400) = 0.5,
            // falling to 0 at rightTo.
            added = (value - rightTo) / (rightFrom - rightTo);
            changed = true;
        }

        //if in safe zone
        if (value > leftTo && value <= rightFrom)
        {
            added = 1;
            changed = true;
        }

        // Positions left of the midpoint play rightAnim; positions at or right of it play
        // leftAnim, on every call.
        if (value < _midPoint)
            animator.Play(rightAnim, baseLayerIndex);
        else
            animator.Play(leftAnim, baseLayerIndex);

        if (value < leftFrom || value > rightTo)
        {
            added = 0;
            changed = true;
        }

        if (changed)
        {
            if (added < 0)
                added *= -1;

            // Bounce plays only on the call where the weight first becomes exactly 1.
            if (added == 1 && _currentWeight != added && bounce)
                animator.Play(bounceAnim, bounceLayerIndex);

            _currentWeight = added;
        }
    }

    void Update()
    {
        animator.SetLayerWeight(finalLayerIndex, _currentWeight);
    }

    private void Awake()
    {
        // Example: leftTo 100 and rightFrom 300 give a midpoint of 200. It is computed once, so
        // later range changes don't move it.
        _midPoint = (rightFrom - leftTo) * .5f + leftTo;
    }
}
