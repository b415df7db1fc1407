/*
 * On first state entry only, restarts the state at a random normalized time from 0 to 1.
 */
using UnityEngine;

public class RandomizeAnimationCycleOffset : StateMachineBehaviour {
	bool _hasRandomized;

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if (!_hasRandomized) {
			animator.Play(stateInfo.fullPathHash, layerIndex, Random.Range(0f, 1f));
			_hasRandomized = true;
		}
    }
}
