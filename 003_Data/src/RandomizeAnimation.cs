using UnityEngine;

public class RandomizeAnimation : StateMachineBehaviour
{
	// OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
	override public void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        // Range with int arguments excludes the maximum, so the "Random" parameter gets 0, 1, 2 or
        // 3.
        animator.SetInteger("Random", Random.Range(0, 4));
    }
}
