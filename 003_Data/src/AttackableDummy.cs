/*
 * Hit target that never dies and belongs to the dummy gang. Each hit may play an effect and pick a
 * random hit animation, which is cleared again shortly afterwards.
 */
using Managers.Effect;
using UnityEngine;
using Random = UnityEngine.Random;

public class AttackableDummy : MonoBehaviour, IAttackable
{
    [SerializeField] private Optional<Animator> animator;
    [SerializeField] private int animationCount;

    [SerializeField] private Optional<Managers.Effect.Effect> hitEffect;

    public bool Alive => true;
    public Gang Gang => Gang.Dummy;
    public Pawn AttackablePawn => null;

    private System.Action action;

    private void Start()
    {
        if (animator.Enabled)
        {
            // -1 is the resting value of Hit, and the reset action restores it after each hit.
            animator.Value.SetInteger(AnimHash.Hit, -1);
            action = () =>
            {
                animator.Value.SetInteger(AnimHash.Hit, -1);
            };
        }
    }

    public void Damage(float damage, AttackType attackType, Pawn attacker)
    {
        if (hitEffect.Enabled)
            EffectManager.Play(hitEffect.Value);

        if (animator.Enabled)
        {
            // The integer Range excludes its upper bound, so indices run from 0 to animationCount
            // - 1; after 0.1 s the action sets Hit back to -1.
            animator.Value.SetInteger(AnimHash.Hit, Random.Range(0, animationCount));
            this.StartDelayed(action, 0.1f);
        }
    }
}
