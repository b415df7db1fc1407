/*
 * Sets the Approach trigger on the target Animator when any collider enters this trigger, and sets
 * Reset when one leaves.
 */
using UnityEngine;

public class AnimationExtras : MonoBehaviour
{
    [SerializeField] private Animator targetAnimator;

	private void OnTriggerEnter(Collider other)
	{
		targetAnimator.SetTrigger(AnimHash.Approach);
	}

	private void OnTriggerExit(Collider other)
	{
		targetAnimator.SetTrigger(AnimHash.Reset);
	}
}
