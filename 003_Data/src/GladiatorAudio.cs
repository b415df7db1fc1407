/*
 * Gives each gladiator sound cue its own public method. Most cues play a clip from the
 * SoundManager's Gladiator set at the pawn skin's position. Taunt, jump and big slam go through
 * Sound.PlaySound instead. Awake caches the manager and the skin, so every cue depends on Awake
 * having run first.
 */
using UnityEngine;

public class GladiatorAudio : MonoBehaviour
{
    private PawnSkin _skin;
    private SoundManager _manager;
    
    private void Awake()
    {
        _manager = SoundManager.I;
        // Passing true lets the search find a PawnSkin on an inactive parent, so the reference is
        // set even when the hierarchy starts disabled.
        _skin = GetComponentInParent<PawnSkin>(true);
    }

    public void SwingAttack() => _manager.Gladiator.Play(_manager.Gladiator.swingAttack, _skin.transform.position);
    
    public void TakeDamage() => _manager.Gladiator.Play(_manager.Gladiator.damage, _skin.transform.position);

    public void Taunt() => Sound.PlaySound(_manager.Gladiator.taunt);

    public void Smash() => _manager.Gladiator.Play(_manager.Gladiator.smash, _skin.transform.position);

    public void Walk()
    {
        // The footstep is dropped whenever the skin asks for it to be skipped.
        if (_skin.SkipFootstep()) return;
        _manager.Gladiator.Play(_manager.Gladiator.walk, _skin.transform.position);
    }

    public void Run()
    {
        if (_skin.SkipFootstep()) return;
        // Run reuses the walk clip but places it at the chest point rather than at the skin's
        // root.
        _manager.Gladiator.Play(_manager.Gladiator.walk, _skin.ChestPoint.position);
    }

    /// <summary>
    /// Unlike the positional cues, this passes the skin's GameObject and the caller's index on to
    /// Sound.PlaySound.
    /// </summary>
    public void Jump(int index) => Sound.PlaySound(_manager.Gladiator.jump, _skin.gameObject, index);

    public void BigSlam(int index) => Sound.PlaySound(_manager.Gladiator.bigSlam, _skin.gameObject, index);

    public void Shoot() => _manager.Gladiator.Play(_manager.Gladiator.shoot, _skin.transform.position);

    public void Struggle() => _manager.Gladiator.Play(_manager.Gladiator.struggle, _skin.transform.position);

    public void HitWall() => _manager.Gladiator.Play(_manager.Gladiator.hitWall, _skin.transform.position);
}
